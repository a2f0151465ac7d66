/*
 * Turns each setting reported by the configurator into a line of text in warnList. It covers more
 * settings than the checker's collector, including autosave on size and on time, log size and
 * threshold, and leaves out only the file retention limit.
 */
using System.Collections.Generic;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    /// <summary>
    /// This handler forms textual description of audit settings
    /// </summary>
    internal class NetAppSettings7ModeReader : NetAppSettings7ModeHandler
    {
        protected IList<string> warnList;

        public NetAppSettings7ModeReader(string serverName, IList<string> warnList, IList<Error> errList)
            : base(serverName, errList)
        {
            this.warnList = warnList;
        }

        public override void OnCifsAudit(bool enabled)
        {
            // !enabled flips the reported current state into the state the setting should have.
            this.warnList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit, !enabled));
        }

        public override void OnCifsAuditFileAccess(bool enabled)
        {
            this.warnList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit_File_Access, !enabled));
        }

        public override void OnLogAutosaveOnSize(bool enabled)
        {
            this.warnList.Add(GenerateOptionStateText(Properties.Resources.NetAppSetting_AutoSaveOnSize, !enabled));
        }

        public override void OnLogAutosaveOnTime(bool enabled)
        {
            this.warnList.Add(GenerateOptionStateText(Properties.Resources.NetAppSetting_AutoSaveOnTime, !enabled));
        }

        public override void OnCifsAuditLiveView(bool enabled)
        {
            this.warnList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit_LiveView, !enabled));
        }

        /// <summary>
        /// The configurator passes the target size first, so this text shows 314572800 rather than
        /// the current size, despite the parameter name.
        /// </summary>
        public override void OnLogSize(long oldValue, long newValue)
        {
            warnList.Add(GenerateOptionStateText(Properties.Resources.NetAppSetting_LogSize, oldValue.ToString()));
        }

        public override void OnLogThreshold(AutosaveThreshold value, AutosaveThreshold threshold)
        {
            // This likewise shows the target threshold, which is the first argument.
            warnList.Add(GenerateOptionStateText(Properties.Resources.NetAppSetting_MaxLogSizeElement, value.ToString()));
        }
        
        /// <summary>
        /// Adds nothing, so retention mismatches never appear in the text.
        /// </summary>
        public override void OnLogAutosaveFileLimit(int newValue, int oldValue)
        {
        }
    }
}
