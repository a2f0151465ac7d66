/*
 * Holds per-folder bookkeeping for a tree being written: the folder name, running counts of child
 * files and folders, and the stream offsets where those two counts are stored.
 */
using System;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class FolderEntry
    {
        private string name;
        private uint fileCount;
        private uint folderCount;
        /// <summary>
        /// Zero means no offset assigned yet; TreeState tests for 0 before setting one.
        /// </summary>
        private ulong fileCountOffset;
        private ulong folderCountOffset;
        
        public FolderEntry(string name)
        {
            this.name = name;
        }
        
        public string Name { get { return name; } }
        
        public uint FileCount { get { return fileCount; } set { fileCount = value; } }
        
        public uint FolderCount { get { return folderCount; } set { folderCount = value; } }
            
        public ulong FileCountOffset
        {
            get { return fileCountOffset; }
            set
            {
                // Only the exact value uint.MaxValue is refused; larger ulong values are accepted.
                if (value == uint.MaxValue)
                {
                    throw new ArgumentException();
                }
                
                fileCountOffset = value;
            }
        }
        
        public ulong FolderCountOffset
        {
            get { return folderCountOffset; }
            set
            {
                if (value == uint.MaxValue)
                {
                    throw new ArgumentException();
                }
                
                folderCountOffset = value;
            }
        }
    }
}
