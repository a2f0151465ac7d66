using System.IO;

namespace EllaVan.CommonHelper.IO
{
    /// <summary>
    /// Serializer interface to store and load exchange containers
    /// </summary>
    /// <typeparam name="T">Container type which is used in stage between data sources</typeparam>
    public interface ISerializer<T>
    {
        /// <summary>
        /// Serializes container
        /// </summary>
        /// <param name="stream">stream to serialize container</param>
        /// <param name="obj">container to serialize</param>
        void Serialize(Stream stream, T obj);

        /// <summary>
        /// Deserializes container
        /// </summary>
        /// <param name="stream">stream to deserialize data from</param>
        /// <returns>Deserialized container</returns>
        T Deserialize(Stream stream);
    }
}
