/*
 * Holds the settings for one email send as mutable properties, with no logic of its own. Each
 * property reads and writes only its own backing field, with no validation or defaults. A new
 * instance therefore has null references and false flags until a caller sets them.
 */
namespace SCMLib.Mail
{
    /// <summary>
    /// Email
    /// </summary>
    public class EmailData
    {
        private XSLTPackType packType;
        private string moGuid;
        private string hostName;
        /// <summary>
        /// The setter stores the list reference it is given, so later changes the caller makes to
        /// that list show through this property.
        /// </summary>
        private System.Collections.Generic.IList<string> emailAddress;
        private SCMLib.ServerSessions.Listeners.IErrorListener emailErrorsOut;
        private bool isAttachment;
        /// <summary>
        /// Nothing here ties this flag to IsAttachment, so the two can be set independently.
        /// </summary>
        private bool compressAttachment;
        private string workingDir;
        private bool isFirstCollection;
        private SCMLib.NMC.NmcSessions.CollectionState dataCollectionState;
        public XSLTPackType PackType
        {
            get { return packType; }
            set { packType = value; }
        }
        public string MoGuid
        {
            get { return moGuid; }
            set { moGuid = value; }
        }
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }
        public System.Collections.Generic.IList<string> EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }
        public SCMLib.ServerSessions.Listeners.IErrorListener EmailErrorsOut
        {
            get { return emailErrorsOut; }
            set { emailErrorsOut = value; }
        }
        public bool IsAttachment
        {
            get { return isAttachment; }
            set { isAttachment = value; }
        }
        public bool CompressAttachment
        {
            get { return compressAttachment; }
            set { compressAttachment = value; }
        }
        public string WorkingDir
        {
            get { return workingDir; }
            set { workingDir = value; }
        }
        public bool IsFirstCollection
        {
            get { return isFirstCollection; }
            set { isFirstCollection = value; }
        }
        public SCMLib.NMC.NmcSessions.CollectionState DataCollectionState
        {
            get { return dataCollectionState; }
            set { dataCollectionState = value; }
        }
    }
}
