/*
 * Holds the managed-object settings: display name, agent switch, audit auto-configuration flag and
 * account.
 */
using FSCRLib.ConfServer.ConfigMap2;

using FSCRLib.ConfServer.DsoMap2;



namespace FSCRLib.ConfServer.ConfigMap2
{
    class ManagedObjectConfig
    {
        [TranslateMember("Name")]
        internal string DisplayName;

        internal class AgentsType
        {
            [TranslateMember]
            internal bool Enabled;
        }

        /// <summary>
        /// Left null until set; CollectorConfig2.UseAgent treats null as its default case, and its
        /// setter creates a new instance.
        /// </summary>
        [TranslateMember]
        internal AgentsType Agents;
        [TranslateMember("AutoAudit")]
        internal bool AuditAutoConfiguration;
        [TranslateMember]
        internal AccountInfoType AccountInfo = new AccountInfoType();
    }
}
