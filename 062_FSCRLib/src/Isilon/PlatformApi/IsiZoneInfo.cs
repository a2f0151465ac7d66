/*
 * Holds the values parsed for one zone; each property simply gets or sets its own backing field
 * without checks, and the three audit event sets are internal flag values that the enumerator
 * fills by OR-ing.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    public class IsiZoneInfo
    {
        private string name;
        /// <summary>
        /// Exposed as ZoneId; the enumerator leaves it at 0 when the response carries no id
        /// element.
        /// </summary>
        private int id;
        private bool isSystem;
        private string path;
        private bool protocolAuditEnable;
        /// <summary>
        /// The three ZoneAuditEvent fields start at the enum's zero value and only gain bits, since
        /// the enumerator ORs each parsed event into them.
        /// </summary>
        private ZoneAuditEvent auditFailure;
        private ZoneAuditEvent auditSuccess;
        private bool syslogForwardingEnabled;
        private ZoneAuditEvent syslogAuditEvents;

        #region Properties
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public int ZoneId
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public bool IsSystem
        {
            get
            {
                return this.isSystem;
            }
            set
            {
                this.isSystem = value;
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public bool ProtocolAuditEnabled
        {
            get
            {
                return this.protocolAuditEnable;
            }
            set
            {
                this.protocolAuditEnable = value;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can read or replace the failure event set, while
        /// Name, ZoneId, IsSystem, Path and the two enable flags are public.
        /// </summary>
        internal ZoneAuditEvent AuditFailure
        {
            get
            {
                return this.auditFailure;
            }
            set
            {
                this.auditFailure = value;
            }
        }

        internal ZoneAuditEvent AuditSuccess
        {
            get
            {
                return this.auditSuccess;
            }
            set
            {
                this.auditSuccess = value;
            }
        }

        /// <summary>
        /// The enumerator leaves this false when the forwarding element is absent from a zone.
        /// </summary>
        public bool SyslogForwardingEnabled
        {
            get
            {
                return this.syslogForwardingEnabled;
            }
            set
            {
                this.syslogForwardingEnabled = value;
            }
        }

        internal ZoneAuditEvent SyslogAuditEvents
        {
            get
            {
                return this.syslogAuditEvents;
            }
            set
            {
                this.syslogAuditEvents = value;
            }
        }
        #endregion
    }
}
