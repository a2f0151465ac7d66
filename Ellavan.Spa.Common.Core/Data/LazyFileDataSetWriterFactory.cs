using System;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Makes a file data set writer in the folder the path function gives; the path is asked for
    /// only when the writer is made.
    /// </summary>
    public abstract class LazyFileDataSetWriterFactory<T>
    {
        private readonly Func<string> getPath;

        protected LazyFileDataSetWriterFactory(Func<string> getPath)
        {
            if (getPath == null) throw new ArgumentNullException("getPath");
            this.getPath = getPath;
        }

        public IFileDataSetWriter<T> Create()
        {
            return CreateDataSetCore(getPath());
        }

        protected abstract IFileDataSetWriter<T> CreateDataSetCore(string path);
    }
}
