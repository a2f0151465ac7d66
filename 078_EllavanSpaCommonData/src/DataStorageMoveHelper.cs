using System;
using System.IO;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>
    /// A storage visitor that moves a storage into a destination parent folder. The destination is
    /// the parent folder combined with either DestCustomName or the storage's current last path
    /// segment. Both Move overloads call Visit directly. Storages can also route here through their
    /// own Accept.
    /// </summary>
    public class DataStorageMoveHelper : IDataStorageVisitor
    {
        private string _destCustomName;
        private string _destParentFolder;

        public DataStorageMoveHelper(string destParentFolder)
        {
            DestParentFolder = destParentFolder;
        }


        /// <summary>
        /// A null or empty value means the storage keeps its current name at the destination.
        /// </summary>
        public string DestCustomName
        {
            get => _destCustomName;

            set => _destCustomName = value;
        }

        public string DestParentFolder
        {
            get => _destParentFolder;

            private set => _destParentFolder = value;
        }

        public void Move(DirectoryDataStorage storage)
        {
            Visit(storage);
        }

        public void Move(CompressedDataStorage storage)
        {
            Visit(storage);
        }

        public void Visit(DirectoryDataStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            string folder = storage.GetFolder();
            string name = GetCustomOrOriginalName(folder);
            // Example: folder C:\a\store, parent D:\x, and no custom name gives D:\x\store. With
            // the custom name "new", it gives D:\x\new.
            string destFolder = Path.Combine(DestParentFolder, name);

            storage.MoveTo(destFolder);
        }

        public void Visit(CompressedDataStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // A compressed storage is a single file, so its file name is used where a directory
            // storage uses its folder name.
            string fileName = storage.GetFileName();
            string name = GetCustomOrOriginalName(fileName);
            string destFile = Path.Combine(DestParentFolder, name);

            storage.MoveTo(destFile);
        }

        /// <summary>
        /// Path.GetFileName returns only the last segment of the path, so the storage's original
        /// parent folder is dropped.
        /// </summary>
        private string GetCustomOrOriginalName(string originalName) =>
            !string.IsNullOrEmpty(DestCustomName) ?
            DestCustomName :
            Path.GetFileName(originalName);
    }
}
