/*
 * Stores data sets as files inside one folder, which is also the storage's identity. Accessors are
 * built by the injected factory from full file paths. Keys are file names, or paths relative to
 * the folder. Files can be copied or moved in. The folder itself can be created, deleted or moved,
 * and later calls then use the new folder. Visitors reach Visit(DirectoryDataStorage) through
 * Accept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Common.Logging;

namespace Ellavan.Spa.Common.Data
{
    public class DirectoryDataStorage : IDataStorage<String, Int64>
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private IKeyConverter<string> _keyConverter;
        private string _folder;
        private readonly IDataSetAccessorFactory _dataSetAccessorFactory;

        public DirectoryDataStorage(string folder, IDataSetAccessorFactory setAccessorFactory)
        {
            _folder = folder;
            _dataSetAccessorFactory = setAccessorFactory;

            KeyConverter = new FileNameKeyConverter();
        }

        /// <summary>
        /// FilesInThisFolder runs as soon as this method is called, so a null template throws at
        /// once. The Select is deferred, so one accessor is built per file while the result is
        /// being enumerated. Only the top-level folder is searched.
        /// </summary>
        public IEnumerable<DataStorageItem<string, T, long>> GetDataAccessors<T>(
            FileSystemObjectNameGenerator.FileParameters fileTemplate,
            IObjectSerializer<T> serializer, DataSetTraits traits) =>
            FilesInThisFolder(_folder, fileTemplate, SearchOption.TopDirectoryOnly)
                .Select(x =>
                {
                    // The key is the bare file name, not the full path, so it stays valid relative
                    // to the folder.
                    string key = GetFileName(x);
                    return new DataStorageItem<string, T, long>(key, Utils.SafeCast<INavigableDataSetAccessor<T, long>>(
                        _dataSetAccessorFactory.GetDataSet(x, serializer, traits)));
                });

        private static string GetFileName(string fullPath)
        {
            string name = Path.GetFileName(fullPath);

            return name;
        }

        public DataStorageItem<string, T, long> GetDataAccessor<T>(string relatedFilePath, IObjectSerializer<T> serializer, DataSetTraits traits)
        {
            // The key stored in the item is relatedFilePath exactly as given. Only the accessor
            // receives the full path inside the folder.
            var fullPath = Path.Combine(_folder, relatedFilePath);
            var accessor = _dataSetAccessorFactory.GetDataSet(fullPath, serializer, traits);

            var item = new DataStorageItem<string, T, long>(relatedFilePath, accessor);
            return item;
        }

        public void AddFileToStorage(string file, bool move)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            Logger.DebugFormat(CultureInfo.InvariantCulture, FormatResources.CREATE_DIRECTORY_DATA_STORAGE_ADD_FILE_TO_STORAGE, file, _folder);

            string fileName = Path.GetFileName(file);
            // A path that ends in a directory separator has an empty file name. It is rejected
            // here instead of being combined into the folder path itself.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(ExceptionResources.INVALID_FILE_PATH, nameof(file));
            }

            // The file keeps its own name inside the storage folder. File.Move and File.Copy throw
            // if a file with that name is already there.
            var newPath = Path.Combine(_folder, fileName);

            if (move)
            {
                File.Move(file, newPath);
            }
            else
            {
                File.Copy(file, newPath);
            }
        }

        public string GetFolder() => _folder;

        public void Create()
        {
            // Directory.CreateDirectory also creates missing parent folders, and it does nothing
            // if the folder already exists.
            var info = Directory.CreateDirectory(_folder);
        }

        public void Delete()
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, FormatResources.DELETE_DIRECTORY_DATA_STORAGE_DELETE___0_, _folder);

            // When the folder is absent, nothing is deleted. When it exists, the folder is deleted
            // with true passed, together with its contents.
            if (Exists) FileUtils.DeleteDirectory(_folder, true);
        }

        public bool Exists => Directory.Exists(_folder);

        public void MoveTo(string newFolder)
        {
            Directory.Move(_folder, newFolder);
            // The field is updated only after Directory.Move succeeds, so a failed move leaves the
            // storage pointing at the old folder.
            _folder = newFolder;
        }

        public void Accept(IDataStorageVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // Double dispatch: the visitor's Visit overload for DirectoryDataStorage is called
            // with this instance.
            visitor.Visit(this);
        }

        public IKeyConverter<string> KeyConverter
        {
            get => _keyConverter;
            private set => _keyConverter = value;
        }

        private static IEnumerable<string> FilesInThisFolder(string folder,
                                                                    FileSystemObjectNameGenerator.FileParameters fileParameters,
                                                                    System.IO.SearchOption searchOption)
        {
            if (fileParameters == null)
            {
                throw new ArgumentNullException(nameof(fileParameters));
            }

            return FileUtils.GetFiles(folder, fileParameters.GetFileTemplate(), searchOption);
        }

        /// <summary>
        /// Maps a key to a file path by combining the folder with the key. A key that is an
        /// absolute path makes Path.Combine return that key unchanged.
        /// </summary>
        private class FileNameKeyConverter : IKeyConverter<string>
        {
            public string GetFileName(string folder, string key)
            {
                var path = Path.Combine(folder, key);

                return path;
            }
        }
    }
}
