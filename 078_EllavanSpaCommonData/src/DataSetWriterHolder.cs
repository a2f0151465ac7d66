/*
 * Creates or opens a data set writer lazily on first use and disposes it with the holder; one
 * instance holds at most one writer.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
    public sealed class DataSetWriterHolder<T> : IDisposable
    {
        private IDataSetWriter<T> _writer;
        private readonly IDataSetAccessor<T> _accessor;
        private readonly bool _allowCreate;

        public DataSetWriterHolder(IDataSetAccessor<T> accessor, bool allowCreate)
        {
            _accessor = accessor;
            _allowCreate = allowCreate;
        }

        public IDataSetWriter<T> Get()
        {
            if (null == _writer)
            {
                // Create is chosen only when creation is allowed and the data set does not exist
                // yet; otherwise OpenWriter is used. Later calls return this cached writer.
                _writer = (_allowCreate == true && _accessor.Exists == false) ? _accessor.Create() : _accessor.OpenWriter();
            }

            return _writer;
        }

        public void Dispose()
        {
            // Get may never have been called, in which case there is nothing to dispose.
            if (null != _writer)
            {
                _writer.Dispose();
            }
        }
    }
}
