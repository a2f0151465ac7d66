using System;
using System.Collections.Generic;

namespace FSCRLib.Isilon.PlatformApi
{
    /// <summary>
    /// Represents Isilon Auditing settings.
    /// </summary>
    public class IsiAuditSettings
    {
        /// <summary>
        /// Both collections are created here and exposed without setters, so callers fill them in
        /// place and they are never null.
        /// </summary>
        private ICollection<string> auditedZones = new List<string>();
        private ICollection<string> ceeServerUris = new List<string>();
        private Boolean configAuditingEnabled;
        private Boolean configSyslogEnabled;

        private string hostname;
        private Boolean protocolAuditingEnabled;

        /// <summary>
        /// Gets audited zones.
        /// </summary>
        public ICollection<string> AuditedZones
        {
            get
            {
                return auditedZones;
            }
        }

        /// <summary>
        /// Gets CEE server URLs.
        /// </summary>
        public ICollection<string> CeeServerUris
        {
            get
            {
                return ceeServerUris;
            }
        }

        /// <summary>
        /// Gets or sets configuration auditing settings.
        /// </summary>
        public Boolean ConfigAuditingEnabled
        {
            get { return configAuditingEnabled; }
            set { configAuditingEnabled = value; }
        }

        /// <summary>
        /// Gets or sets configuration syslog forwarding.
        /// </summary>
        public Boolean ConfigSyslogEnabled
        {
            get { return configSyslogEnabled; }
            set { configSyslogEnabled = value; }
        }

        /// <summary>
        /// Gets or sets Hostname.
        /// </summary>
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        /// <summary>
        /// Gets or sets protocol auditing settings.
        /// </summary>
        public Boolean ProtocolAuditingEnabled
        {
            get { return protocolAuditingEnabled; }
            set { protocolAuditingEnabled = value; }
        }
    }
}
