/*
 * Serializable record of one changes file in a Version0 session: its name, container type, and
 * change and access counts. The parameterless constructor lets XmlSerializer create it. The counts
 * stay -1 until a caller or the serializer supplies them.
 */
using System;

namespace FSCRLib.ServerSessions.Version0
{
    [Serializable]
    public class ChangesFile
    {
        private string fileName;
        /// <summary>
        /// ZipContainer is used whenever no type is given, for example by the parameterless
        /// constructor.
        /// </summary>
        private ChangesFileType fileType = ChangesFileType.ZipContainer;
        /// <summary>
        /// -1 marks a count that was never set, which is distinct from a real count of zero. The
        /// two-argument constructor leaves both counts at -1.
        /// </summary>
        private int changesCount = -1;
        private int accessesCount = -1;

        public ChangesFile()
        { }
        public ChangesFile(string fileName, ChangesFileType type)
        {
            this.fileName = fileName;
            this.fileType = type;
        }
        public ChangesFile(string fileName, ChangesFileType type, int changesCount, int accessesCount)
        {
            this.fileName = fileName;
            this.fileType = type;
            this.changesCount = changesCount;
            this.accessesCount = accessesCount;
        }

        public ChangesFileType FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public int ChangesCount
        {
            get { return changesCount; }
            set { changesCount = value; }
        }
        public int AccessesCount
        {
            get { return accessesCount; }
            set { accessesCount = value; }
        }
    }
}
