namespace EllaVan.CommonHelper.IO
{
    using System;

    /// <summary>
    ///  Deserializes data from stream or file
    /// </summary>
    /// <typeparam name="T">serialized data type</typeparam>
    public interface IObjectReader<T> : IDisposable
    {
        /// <summary>
        /// Reads serialized data.
        /// </summary>
        /// <returns>Serialized data type</returns>
        T Read();
    }
}
