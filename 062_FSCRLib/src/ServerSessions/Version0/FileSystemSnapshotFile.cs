/*
 * Serializable record of one file system snapshot file: its name, its type and a count. It offers
 * a parameterless constructor for deserialization and two convenience constructors, one of which
 * leaves Count unset.
 */
using System;

namespace FSCRLib.ServerSessions.Version0
{
    [Serializable]
    public class FileSystemSnapshotFile
    {
        private FileSystemSnapshotFileType fileType;
        private string fileName;
        /// <summary>
        /// -1 means no count was supplied; only the three-argument constructor or the setter
        /// replaces it.
        /// </summary>
        private int count = -1;

        public FileSystemSnapshotFile()
        { }
        public FileSystemSnapshotFile(string fileName, FileSystemSnapshotFileType type)
        {
            this.fileName = fileName;
            this.fileType = type;
        }
        public FileSystemSnapshotFile(string fileName, FileSystemSnapshotFileType type, int count)
        {
            this.fileName = fileName;
            this.fileType = type;
            this.count = count;
        }

        public FileSystemSnapshotFileType FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public int Count
        {
            get { return count; }
            set { count = value; }
        }

    }
}
