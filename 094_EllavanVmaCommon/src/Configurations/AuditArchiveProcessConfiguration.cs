/*
 * Plain holders for audit collector settings. AuditArchiveConfiguration carries a bulk node count
 * and copy retry settings, all starting at zero. AuditConfiguration carries server, user and
 * password, a connection timeout, a warning switch, an optional SSL protocol mask, and two lists
 * of object type and path records to omit or to keep. Callers fill the values through the
 * properties; nothing here checks them.
 */
namespace Ellavan.Vma.Common.Configurations
{
    public class AuditArchiveConfiguration
    {
        public AuditArchiveConfiguration()
        {
            BulkNodeCount = 0;
            CopyRetryCount = 0;
            CopyRetryDelayMilliseconds = 0;
            CopyRetryDelayMultiplier = 0;
        }

        public int BulkNodeCount { get; set; }
        public int CopyRetryCount { get; set; }
        public int CopyRetryDelayMilliseconds { get; set; }
        public int CopyRetryDelayMultiplier { get; set; }
    }

    public class AuditConfiguration
    {
        /// <summary>
        /// A readonly instance field rather than a const; the constructor uses it as the starting
        /// ConnectionTimeout.
        /// </summary>
        public readonly int DefaultConnectionTimeout = 600000;

        private string _itemValue;
        private string _serverName;
        private string _userName;

        private System.Security.SecureString _password;
        private int _connectionTimeout;
        private bool _logUnsupportedEventWarning;
        /// <summary>
        /// Null means no mask was given; the constructor leaves it null.
        /// </summary>
        private int? _sslProtocolMask;

        public AuditConfiguration()
        {
            ItemValue = string.Empty;
            ServerName = string.Empty;
            UserName = string.Empty;
            // Starts as an empty SecureString rather than null, so readers can use Password
            // without a null check.
            Password = new System.Security.SecureString();
            ConnectionTimeout = DefaultConnectionTimeout;
            LogUnsupportedEventWarning = true;
        }

        /// <summary>
        /// One object type and path pair for the omit and keep lists; both parts start as empty
        /// strings.
        /// </summary>
        public class OmitRecord
        {
            private string _objectType = string.Empty;
            private string _objectPath = string.Empty;

            public OmitRecord()
            {
            }

            public string ObjectType
            {
                get { return _objectType; }
                set { _objectType = value; }
            }

            public string ObjectPath
            {
                get { return _objectPath; }
                set { _objectPath = value; }
            }
        }

        /// <summary>
        /// Readonly and exposed through getter-only properties, so callers change the list's
        /// contents but can never replace the list itself.
        /// </summary>
        private readonly System.Collections.Generic.List<OmitRecord> _omitRecords =
                new System.Collections.Generic.List<OmitRecord>();

        private readonly System.Collections.Generic.List<OmitRecord> _dontOmitRecords =
                new System.Collections.Generic.List<OmitRecord>();

        public System.Collections.Generic.List<OmitRecord> OmitRecords
        {
            get { return _omitRecords; }
        }

        public System.Collections.Generic.List<OmitRecord> DontOmitRecords
        {
            get { return _dontOmitRecords; }
        }

        public string ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public System.Security.SecureString Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public int ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set { _connectionTimeout = value; }
        }

        public bool LogUnsupportedEventWarning
        {
            get { return _logUnsupportedEventWarning; }
            set { _logUnsupportedEventWarning = value; }
        }

        public int? SslProtocolMask
        {
            get { return _sslProtocolMask; }
            set { _sslProtocolMask = value; }
        }
    }
}
