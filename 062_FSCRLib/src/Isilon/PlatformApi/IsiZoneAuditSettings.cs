/*
 * Immutable set of a zone's audit settings: the success, failure and syslog event flags, and
 * whether syslog forwarding is on. Only the forwarding flag is public; the event flags stay
 * internal.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    public class IsiZoneAuditSettings
    {
        private readonly ZoneAuditEvent m_failure;
        private readonly ZoneAuditEvent m_success;
        private readonly bool m_enabled;
        private readonly ZoneAuditEvent m_syslog;

        /// <summary>
        /// Values are stored as given; an event value of zero means no events of that kind.
        /// </summary>
        internal IsiZoneAuditSettings(ZoneAuditEvent success, ZoneAuditEvent failure, bool enabled, ZoneAuditEvent syslog)
        {
            m_success = success;
            m_failure = failure;
            m_enabled = enabled;
            m_syslog = syslog;
        }

        internal ZoneAuditEvent AuditFailure
        {
            get
            {
                var h = this;

                return h.m_failure;
            }
        }

        internal ZoneAuditEvent AuditSuccess
        {
            get
            {
                var l = this;

                return l.m_success;
            }
        }

        public bool SyslogForwardingEnabled
        {
            get
            {
                var e = this;

                return e.m_enabled;
            }
        }

        internal ZoneAuditEvent SyslogAuditEvents
        {
            get
            {
                var p = this;

                return p.m_syslog;
            }
        }
    }
}
