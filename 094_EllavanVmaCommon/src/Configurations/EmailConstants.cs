using System;

namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// Shared folder names, buffer prefix and the change action names written with each audited
    /// change.
    /// </summary>
    public static class EmailConstants
    {
        /// <summary>
        /// Folder where collector configurations and mail buffers are stored
        /// </summary>
        public static readonly string CollectorName = "Collector";

        /// <summary>
        /// Mail buffer server name
        /// </summary>
        public static readonly string MailBufferName = "Sessions";

        /// <summary>
        /// Generated sample name of the folder with compressed data
        /// </summary>
        public static readonly string CollectorSiteCode = "CollectorId";

        /// <summary>
        /// Generated sample name of the file with compressed data
        /// </summary>
        public static readonly string AttachmentsFileName = "cache";

        /// <summary>
        /// Constant of mail buffer folder prefix 
        /// </summary>
        public static readonly string MailBufferFolderPrefix = "~";

        /// <summary>
        /// Operation ADD
        /// </summary>
        public static readonly String ActionAdded = "ADD";

        /// <summary>
        /// Operation REMOVE
        /// </summary>
        public static readonly String ActionRemoved = "REMOVE";

        /// <summary>
        /// Operation MODIFY
        /// </summary>
        public static readonly String ActionModified = "MODIFY";

        /// <summary>
        /// Operation MOVE
        /// </summary>
        public static readonly String ActionMoved = "MOVE";

        /// <summary>
        /// Operation RENAME
        /// </summary>
        public static readonly String ActionRenamed = "RENAME";

        /// <summary>
        /// Operation SUCCESSFUL_LOGON
        /// </summary>
        public static readonly String ActionSuccessfulLogon = "SUCCESSFUL_LOGON";

        /// <summary>
        /// Operation FAILED_LOGON
        /// </summary>
        public static readonly String ActionFailedLogon = "FAILED_LOGON";
    }
}
