/*
 * Applies corrections on the filer as the configurator reports mismatches, with each handler
 * method writing the target value through its own NaCifsAudit connection. Boolean callbacks
 * receive the current state, so they write its negation; numeric callbacks receive the target
 * first and write that. A failed write becomes a Warning in the shared error list instead of
 * stopping the run, so later settings are still attempted.
 */
using System;
using System.Collections.Generic;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.SevenMode;
using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    /// <summary>
    /// This handler tries to fix incorrect audit settings
    /// </summary>
    internal class NetAppSettings7ModeWriter : NetAppSettings7ModeHandler
    {
        private NaCifsAudit naCifsAudit;

        public NetAppSettings7ModeWriter(NaConnectionParameters connectionParameters, string serverName, IList<Error> errList)
            : base(serverName, errList)
        {
            // This is a separate NaCifsAudit from the one the configurator reads, built from the
            // same connection parameters.
            this.naCifsAudit = new NaCifsAudit(connectionParameters);
        }

        public override void OnCifsAudit(bool enabled)
        {
            try
            {
                // The configurator reports false when auditing is off, so this writes true.
                naCifsAudit.Enabled = !enabled;
            }
            catch (NaException ex)
            {
                // Only NaException is caught here and in the next five setters; other exceptions
                // propagate to the caller.
                handleExceptions(Properties.PolicyResources.NetAppSetting_CIFS_Audit, ex);
            }
        }

        public override void OnCifsAuditFileAccess(bool enabled)
        {
            try
            {
                naCifsAudit.FileAccessEvents = !enabled;
            }
            catch (NaException ex)
            {
                handleExceptions(Properties.PolicyResources.NetAppSetting_CIFS_Audit_File_Access, ex);
            }
        }

        public override void OnLogSize(long newValue, long oldValue)
        {
            try
            {
                // newValue is the 300 MiB target.
                naCifsAudit.LogSize = newValue;
            }
            catch (NaException ex)
            {
                handleExceptions(Properties.Resources.NetAppSetting_LogSize, ex);
            }
        }

        public override void OnLogThreshold(AutosaveThreshold value, AutosaveThreshold threshold)
        {
            try
            {
                naCifsAudit.AutoSaveOnSizeThreshold = value;
            }
            catch (NaException ex)
            {
                handleExceptions(Properties.Resources.NetAppSetting_MaxLogSizeElement, ex);
            }
        }

        public override void OnLogAutosaveOnSize(bool enabled)
        {
            try
            {
                // Autosave on size is reported false when it is off, so this turns it on; autosave
                // on time is reported true and is turned off.
                naCifsAudit.AutoSaveOnSize = !enabled;
            }
            catch (NaException ex)
            {
                handleExceptions(Properties.Resources.NetAppSetting_AutoSaveOnSize, ex);
            }
        }

        public override void OnLogAutosaveOnTime(bool enabled)
        {
            try
            {
                naCifsAudit.AutoSaveOnTime = !enabled;
            }
            catch (NaException ex)
            {
                handleExceptions(Properties.Resources.NetAppSetting_AutoSaveOnTime, ex);
            }
        }

        public override void OnCifsAuditLiveView(bool enabled)
        {
            try
            {
                naCifsAudit.LiveView = !enabled;
            }
            catch (Exception ex)
            {
                // Catches every exception type, unlike the NaException-only setters above.
                handleExceptions(Properties.PolicyResources.NetAppSetting_CIFS_Audit_LiveView, ex);
            }
        }

        public override void OnLogAutosaveFileLimit(int value, int threshold)
        {
            try
            {
                // value is the retention count computed from free space, for example 227.
                naCifsAudit.AutoSaveFileLimit = value;
            }
            catch (Exception ex)
            {
                handleExceptions(Properties.Resources.NetAppSetting_FileRetention, ex);
            }
        }

        /// <summary>
        /// Upadte error list
        /// </summary>
        /// <param name="setting">Setting that couldn't be updated</param>
        /// <param name="exception">Exception describes the cause</param>
        private void handleExceptions(string setting, Exception exception)
        {
            // The setting's display name and the exception message are both placed into the
            // FailedToConfigureNetapp text; serverName and errList come from the base handler.
            string errorDescription = Funcs.Formatter(Properties.Resources.FailedToConfigureNetapp, setting, exception.Message);
            errList.Add(new Error(SeverityLevel.Warning, serverName, errorDescription));
        }
    }
}
