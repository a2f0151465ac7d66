using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// How a system snapshot is stored: one compressed file, or the first entry of a zip archive.
    /// </summary>
    public enum SnapshotFileType
    {
        File = 0,
        Archive = 1
    }

    /// <summary>
    /// A system snapshot file of a server session: its name in the session folder, how it is stored
    /// and how many objects it holds.
    /// </summary>
    [Serializable]
    public class SystemSnapshotFile
    {
        public SystemSnapshotFile()
        {
        }

        public SystemSnapshotFile(string fileName, int count)
            : this(fileName, SnapshotFileType.File, count)
        {
        }

        public SystemSnapshotFile(string fileName, SnapshotFileType fileType, int count)
        {
            FileName = fileName;
            FileType = fileType;
            Count = count;
        }

        public string FileName { get; set; }

        public SnapshotFileType FileType { get; set; }

        public int Count { get; set; }
    }
}
