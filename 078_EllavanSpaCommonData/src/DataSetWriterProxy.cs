/*
 * Forwards appends and flushes to another writer held in a ResourceWrapper. Subclasses can change
 * behaviour by overriding the protected Core methods. Disposing the proxy disposes the wrapper,
 * and the ownership flag given at construction travels with it.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
    public class DataSetWriterProxy<T> : IDataSetWriter<T>
    {
        private readonly ResourceWrapper<IDataSetWriter<T>> _subject;
        
        public DataSetWriterProxy(ResourceWrapper<IDataSetWriter<T>> subject)
        {
            if (null == subject)
            {
                throw new ArgumentNullException(nameof(subject));
            }
            _subject = subject;
        }

        public DataSetWriterProxy(IDataSetWriter<T> subject, bool owned)
        {
            if (null == subject)
            {
                throw new ArgumentNullException(nameof(subject));
            }
            // The owned flag goes to the wrapper. It decides whether disposing the proxy also
            // disposes the subject writer.
            _subject = new ResourceWrapper<IDataSetWriter<T>>(subject, owned);
        }

        public void AppendRecord(T record)
        {
            AppendRecordCore(record);
        }
        
        public void Flush()
        {
            FlushCore();
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void AppendRecordCore(T source)
        {
            _subject.Get().AppendRecord(source);
        }
        
        protected virtual void FlushCore()
        {
            _subject.Get().Flush();
        }

        /// <summary>
        /// When disposing is false, the wrapper is left alone, since a managed object may already
        /// have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subject.Dispose();
            }
        }
    }
}
