/*
 * Compares an Isilon access zone's audit configuration with the required settings and reports each
 * difference to a handler. It first finds the named zone among the enumerated zones, then reads
 * the global audit settings. The zone's success and failure events are read from one of two
 * sources, chosen by the OS version. Protocol auditing, success events and failure events are
 * checked independently, so a single call can raise several callbacks.
 */
using System;

using FSCRLib.AuditConfigurator;
using FSCRLib.Isilon.PlatformApi;

namespace FSCRLib.AuditConfigurator.Isilon
{
    class IsilonSettingsConfigurator
    {
        /// <summary>
        /// Default OS version from which zone audit events come from the separate zone audit
        /// settings call instead of the zone listing.
        /// </summary>
        internal static readonly Version DefaultGranularAuditMinVersion = new Version("7.1");
        internal static readonly Version MinimalSupportedVersion = new Version("7.0.1.4");
        private string zoneName;
        private string serverName;
        private IsiZoneEnumerator zoneEnumerator;
        private IsiZoneAuditSettingsReader zoneAuditSettingsReader;
        private IsiAudit audit;
        private IsiConnectionParameters isiConParams;

        /// <summary>
        /// Starts at the default but can be replaced through the internal property.
        /// </summary>
        private Version granularAuditMinVersion = DefaultGranularAuditMinVersion;

        internal Version GranularAuditMinVersion
        {
            get { return this.granularAuditMinVersion; }
            set { this.granularAuditMinVersion = value; }
        }

        public IsilonSettingsConfigurator(IsiConnectionParameters iscp, string serverName, string zoneName)
        {
            this.isiConParams = iscp;
            this.serverName = serverName;
            this.zoneName = zoneName;

            this.zoneEnumerator = new IsiZoneEnumerator(iscp);
            this.zoneAuditSettingsReader = new IsiZoneAuditSettingsReader(iscp);
            this.audit = new IsiAudit(iscp);
        }

        public void CheckSettings(IsilonSettingsHandler handler, ZoneAuditEvent auditSuccessEvents, ZoneAuditEvent auditFailureEvents, Version actualOSVersion)
        {
            // Obtain zone settings
            IsiZoneInfo actualZoneInfo = null;
            foreach (IsiZoneInfo zoneInfo in this.zoneEnumerator.Enumerate())
            {
                // The zone name is matched ordinally and case-insensitively, and the first match
                // wins.
                if (StringComparer.OrdinalIgnoreCase.Equals(zoneInfo.Name, this.zoneName))
                {
                    actualZoneInfo = zoneInfo;
                    break;
                }
            }
            if (actualZoneInfo == null)
            {
                // An unknown zone throws, with the zone name as the actual value, before any
                // handler callback runs.
                throw new ArgumentOutOfRangeException("zoneName", this.zoneName);
            }

            // Obtain global settings
            IsiAuditSettings actualAuditSettings = this.audit.GetSettings();

            // Obtain zone's audit events settings
            ZoneAuditEvent actualZoneAuditSuccessEvents = ZoneAuditEvent.None;
            ZoneAuditEvent actualZoneAuditFailureEvents = ZoneAuditEvent.None;

            if (actualOSVersion < this.GranularAuditMinVersion)
            {
                actualZoneAuditSuccessEvents = actualZoneInfo.AuditSuccess;
                actualZoneAuditFailureEvents = actualZoneInfo.AuditFailure;
            }
            else
            {
                IsiZoneAuditSettings actualZoneAuditSettings = this.zoneAuditSettingsReader.Read(this.zoneName);
                actualZoneAuditSuccessEvents = actualZoneAuditSettings.AuditSuccess;
                actualZoneAuditFailureEvents = actualZoneAuditSettings.AuditFailure;
            }


            // Compare settings
            if (actualAuditSettings.ProtocolAuditingEnabled==false||
                actualZoneInfo.ProtocolAuditEnabled == false)
            {
                // Reported as disabled if either the global switch or the zone switch is off.
                // Nothing is reported when both are on.
                handler.OnProtocolAuditEnabled(false);
            }
            // Exact enum equality is used, so extra events raise the callback as well as missing
            // ones. The required value is passed first and the actual value second.
            if (actualZoneAuditSuccessEvents != auditSuccessEvents)
            {
                handler.OnAuditSuccessEvents(auditSuccessEvents, actualZoneAuditSuccessEvents);
            }
            if (actualZoneAuditFailureEvents != auditFailureEvents)
            {
                handler.OnAuditFailureEvents(auditFailureEvents, actualZoneAuditFailureEvents);
            }
        }
    }
}
