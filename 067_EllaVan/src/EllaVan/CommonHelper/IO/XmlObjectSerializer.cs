namespace EllaVan.CommonHelper.IO
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializes objects as XML through <see cref="XmlSerializer"/>.
    /// </summary>
    /// <typeparam name="T">Serialized data type</typeparam>
    public class XmlObjectSerializer<T> : ISerializer<T>
    {
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        /// <inheritdoc />
        public void Serialize(Stream stream, T obj)
        {
            this.serializer.Serialize(stream, obj);
        }

        /// <inheritdoc />
        public T Deserialize(Stream stream)
        {
            return (T)this.serializer.Deserialize(stream);
        }
    }
}
