using System;
using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// A file server and the shares audited on it: all of them, or those whose UNC paths
    /// (\\server\tail) are listed by their tails.
    /// </summary>
    [Serializable]
    public class WindowsFileServerSource : SharedObjectSource
    {
        private string serverName = string.Empty;
        private bool auditAllShares;
        private List<string> uncPathTails = new List<string>();

        public WindowsFileServerSource()
        {
        }

        /// <summary>
        /// Copies the server, the all-shares flag and the share tails.
        /// </summary>
        public WindowsFileServerSource(WindowsFileServerSource wfss)
        {
            serverName = wfss.serverName;
            auditAllShares = wfss.auditAllShares;
            uncPathTails = new List<string>(wfss.uncPathTails);
        }

        public WindowsFileServerSource(string serverName, string uncPath)
        {
            this.serverName = serverName;
            AddUncPath(uncPath);
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public bool AuditAllShares
        {
            get { return auditAllShares; }
            set { auditAllShares = value; }
        }

        public List<string> UncPathTails
        {
            get { return uncPathTails; }
            set { uncPathTails = value; }
        }

        /// <summary>
        /// Adds the share of a UNC path: its server becomes the server when none is set yet, and
        /// the rest of the path is kept as a tail.
        /// </summary>
        public void AddUncPath(string uncPath)
        {
            if (string.IsNullOrEmpty(uncPath))
                return;
            string[] parts = uncPath.TrimStart('\\').Split(new char[] { '\\' }, 2);
            if (string.IsNullOrEmpty(serverName))
                serverName = parts[0];
            if (parts.Length > 1 && !string.IsNullOrEmpty(parts[1]) && !uncPathTails.Contains(parts[1]))
                uncPathTails.Add(parts[1]);
        }

        public override string ToString()
        {
            return serverName;
        }

        public override string ToStringEx()
        {
            return serverName;
        }

        public override string SourceTypeName
        {
            get { return "Windows file server"; }
        }

        public override object Clone()
        {
            return new WindowsFileServerSource(this);
        }

        public override bool Equals(object other)
        {
            if (other != null && other.GetType() == this.GetType())
                return string.Equals(serverName, ((WindowsFileServerSource)other).serverName, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(serverName ?? string.Empty);
        }
    }

    /// <summary>
    /// A NetApp filer: how it is reached, with which account, and where its audit log share is
    /// (empty for the automatic settings).
    /// </summary>
    [Serializable]
    public class NetAppFileServerSource : WindowsFileServerSource
    {
        public enum ConnectionType
        {
            Auto,
            Https,
            Http
        }

        private ConnectionType conType = ConnectionType.Auto;
        private string login = string.Empty;
        private string password = string.Empty;
        private bool useCustomCredentials;
        private string shareLogPath = string.Empty;
        private string mgmtServerName = string.Empty;

        public ConnectionType ConType
        {
            get { return conType; }
            set { conType = value; }
        }

        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        /// <summary>
        /// Kept as given; callers store it encrypted.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public bool UseCustomCredentials
        {
            get { return useCustomCredentials; }
            set { useCustomCredentials = value; }
        }

        public string ShareLogPath
        {
            get { return shareLogPath; }
            set { shareLogPath = value; }
        }

        public string MgmtServerName
        {
            get { return mgmtServerName; }
            set { mgmtServerName = value; }
        }

        public override string SourceTypeName
        {
            get { return "NetApp file server"; }
        }

        public override object Clone()
        {
            NetAppFileServerSource copy = (NetAppFileServerSource)MemberwiseClone();
            copy.UncPathTails = new List<string>(UncPathTails);
            return copy;
        }
    }
}
