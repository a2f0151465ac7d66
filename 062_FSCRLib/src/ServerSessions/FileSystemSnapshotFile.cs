using System;

namespace FSCRLib.ServerSessions
{
    /// <summary>
    /// This class represents an XML file created by FSCS Server, which can be transferred to the client.
    /// </summary>
    [Serializable]
    public class FileSystemSnapshotFile
    {
        /// <summary>
        /// Versions of the snapshot file format; CurrentVersion is V2.
        /// </summary>
        public const int V0 = 0;
        public const int V1 = 1;
        public const int V2 = 2;
        public const int CurrentVersion = 2;

        private string fileName;
        /// <summary>
        /// New files default to the V2 format unless a constructor sets another type.
        /// </summary>
        private int fileType = V2;
        /// <summary>
        /// -1 means the number of objects was never given; only the three-argument constructor sets
        /// it.
        /// </summary>
        private int count = -1;

        /// <summary>
        /// Parameterless constructor kept private, so callers must supply a file name.
        /// </summary>
        private FileSystemSnapshotFile() { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="fileName">A name of the file that can be transfered to the client by the web service.</param>
        public FileSystemSnapshotFile(string fileName) :this()
        {
            this.fileName = fileName;
        }

        public FileSystemSnapshotFile(string fileName, int fileType)
            : this(fileName)
        {
            this.fileType = fileType;
        }

        public FileSystemSnapshotFile(string fileName, int fileType, int count)
            : this(fileName, fileType)
        {
            this.count = count;
        }

        /// <summary>
        /// A type of the file. Allows the Client to define&interpret correctly the contents of the file.
        /// </summary>
        public int FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        /// <summary>
        /// A name of the file that can be transfered to the client by the web service.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// A number of objects in the file.
        /// </summary>
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
    }
}
