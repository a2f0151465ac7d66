namespace EllaVan.CommonHelper.IO
{
    using System.IO;

    /// <summary>
    /// Reads an object from a file through a serializer.
    /// </summary>
    /// <typeparam name="T">Serialized data type</typeparam>
    public class SerializableObjectStorage<T> : IObjectReader<T>
    {
        private readonly string filePath;
        private readonly ISerializer<T> serializer;

        public SerializableObjectStorage(string filePath, ISerializer<T> serializer)
        {
            this.filePath = filePath;
            this.serializer = serializer;
        }

        /// <summary>
        /// Opens the file for each read and closes it before returning.
        /// </summary>
        public T Read()
        {
            using (var stream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return this.serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the object to the file, replacing what was there.
        /// </summary>
        public void Write(T obj)
        {
            using (var stream = new FileStream(this.filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                this.serializer.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Nothing is held open between reads.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
