/*
 * Gives access to per-source position logs kept as files in one folder, each read and written as
 * long values through a binary data accessor. Every member builds a new DirectoryDataStorage over
 * the same folder and factory, so nothing is cached between calls.
 */
using System;
using System.IO;

namespace Ellavan.Spa.Common.Data
{
    public class LogDataHolder : ILogDataHolder<string, string>
    {
        private readonly string fileExtension;
        private readonly IDataSetAccessorFactory dataSetAccessorFactory;
        private readonly string folder;

        public LogDataHolder(string folder, string fileExtension, IDataSetAccessorFactory dataSetAccessorFactory)
        {
            this.folder = folder;
            this.fileExtension = fileExtension;
            this.dataSetAccessorFactory = dataSetAccessorFactory;
        }

        public DataStorageItem<string, long, long> GetPositionLog(string source)
        {
            // Trailing separators are trimmed before the extension is added. On Windows, folder
            // "logs", source "app\" and extension ".pos" give "logs\app.pos" rather than a name
            // inside a directory.
            string path = Path.Combine(folder, source).TrimEnd(Path.DirectorySeparatorChar).TrimEnd(Path.AltDirectorySeparatorChar) + fileExtension;
            return GetPositionLogDataStorage().GetDataAccessor<long>(path, new PlainLongObjectSerializer(), DataSetUtils.GetDefaultBinaryTraits());
        }

        public void Create()
        {
            GetPositionLogDataStorage().Create();
        }

        public bool Exists
        {
            get { return GetPositionLogDataStorage().Exists; }
        }

        private DirectoryDataStorage GetPositionLogDataStorage()
        {
            return new DirectoryDataStorage(this.folder, this.dataSetAccessorFactory);
        }
    }
}
