/*
 * Holds the settings for a twin storage manager as plain get/set properties over private fields:
 * an error handler, a path, a reverse-read flag, three chunk sizes and an auto-move flag. Setters
 * store values exactly as given, with no checks, so a new instance carries the field defaults
 * below until a caller overwrites them.
 */
using System.IO;
using Ellavan.Common.Logger;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
namespace SCMLib.HostImpl
{
    internal class TwinStorageManagerOptions
    {
        public IErrorHandler ErrorHandler
        {
            get
            {
                return errorHandler;
            }
            set
            {
                errorHandler = value;
            }
        }
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
        public bool ReverseRead
        {
            get
            {
                return reverseRead;
            }
            set
            {
                reverseRead = value;
            }
        }
        public int MoveChunkSize
        {
            get
            {
                return moveChunkSize;
            }
            set
            {
                moveChunkSize = value;
            }
        }
        public int ReaderChunkSize
        {
            get
            {
                return readerChunkSize;
            }
            set
            {
                readerChunkSize = value;
            }
        }
        public int WriterChunkSize
        {
            get
            {
                return writerChunkSize;
            }
            set
            {
                writerChunkSize = value;
            }
        }
        public bool AutoMoveItems
        {
            get
            {
                return autoMoveItems;
            }
            set
            {
                autoMoveItems = value;
            }
        }
        /// <summary>
        /// Has no initializer, so ErrorHandler returns null until a caller assigns it.
        /// </summary>
        private IErrorHandler errorHandler;
        /// <summary>
        /// Path stays null until set.
        /// </summary>
        private string path = null;
        /// <summary>
        /// Reverse reading is on by default; only setting ReverseRead to false turns it off.
        /// </summary>
        private bool reverseRead = true;
        /// <summary>
        /// The three chunk sizes each start at 500 and are independent, so changing one leaves the
        /// other two at 500.
        /// </summary>
        private int moveChunkSize = 500;
        private int readerChunkSize = 500;
        private int writerChunkSize = 500;
        /// <summary>
        /// Auto-moving is off unless AutoMoveItems is set to true.
        /// </summary>
        private bool autoMoveItems = false;
    }
}
