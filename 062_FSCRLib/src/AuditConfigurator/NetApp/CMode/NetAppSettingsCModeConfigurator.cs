/*
 * Checks clustered-mode file service audit configuration through the NaFileserviceAudit wrapper.
 * It reports disabled auditing and a missing file-ops category to the handler; the two checks are
 * independent, so both callbacks can fire.
 */
using System;

using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;

namespace FSCRLib.AuditConfigurator.NetApp.CMode
{
    class NetAppSettingsCModeConfigurator
    {
        internal static readonly Version MinimalSupportedVersion = new Version("8.1");

        private string serverName;
        private NaFileserviceAudit audit;
        private NaConnectionParameters nacp;

        public NetAppSettingsCModeConfigurator(NaConnectionParameters nacp, string serverName)
        {
            this.nacp = nacp;
            this.serverName = serverName;
            this.audit = new NaFileserviceAudit(nacp);
        }

        public void CheckSettings(INetAppSettingsCModeHandler handler)
        {
            if (!audit.Config.IsEnabled.Value)
            {
                handler.OnVServerAudit(false);
            }
            // When AuditEvents is null the intersection stays null, which never equals None, so
            // unknown categories raise no callback. Otherwise the result is None only when the
            // FileOps bit is absent.
            var intersection = audit.Config.AuditEvents == null ? null : audit.Config.AuditEvents & FileserviceAuditConfig.EventCategory.FileOps;
            if (intersection == FileserviceAuditConfig.EventCategory.None)
            {
                handler.OnVServerAuditFileOps(false); 
            }
        }
    }
}
