namespace EllaVan.CommonHelper.IO
{
    using System;

    /// <summary>
    /// Serializes data and writes to stream or file
    /// </summary>
    /// <typeparam name="T">Serialized data type</typeparam>
    public interface IObjectWriter<T> : IDisposable
    {
        /// <summary>
        /// Serializes and writes object to stream or file
        /// </summary>
        /// <param name="item">Data to write</param>
        void Write(T item);
    }
}
