/*
 * Checks a 7-Mode filer's CIFS audit settings and hands automatic reconfiguration to a separate
 * configurator. CheckSettings runs NetAppSettings7ModeConfigurator.CheckSettings with a private
 * collector. The collector turns each reported core audit problem into a line of text, and the
 * method then folds all those lines into one Error for the server. Both public methods build fresh
 * objects from the connection parameters on each call and return a new error list.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.ServerSessions;
using FSCRLib.TaskInfo;
using FSCRLib.NetAppFunctions.Helper.NonSdk;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    /// <summary>
    /// NetApp audit settings checker
    /// </summary>
    internal class NetAppAuditSettings7ModeChecker
    {
        private ReportOptions reportOptions;

        public NetAppAuditSettings7ModeChecker(ReportOptions reportOptions)
        {
            this.reportOptions = reportOptions;
        }

        /// <summary>
        /// Check CIFS audit settings
        /// </summary>
        /// <param name="connectionParameters"></param>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public ICollection<Error> CheckSettings(NaConnectionParameters connectionParameters, string serverName)
        {
            // Shared with the collector through its base constructor, so anything the base handler
            // records there also ends up in the returned collection.
            List<Error> errors = new List<Error>();

            List<string> list = new List<string>();

            NetAppSettings7ModeConfigurator netAppConfigurator = new NetAppSettings7ModeConfigurator(connectionParameters, serverName);
            netAppConfigurator.CheckSettings(new IncompatibleSettingsCollector(serverName, list, errors));
            // An empty list means none of the three options the collector tracks was off target.
            // Otherwise all problems go into a single Error-level entry rather than one entry per
            // setting.
            if (list.Count > 0)
            {
                string message = Funcs.CurrentCultureFormatter(Properties.Resources.NetAppIncompatibleConfig, AuditSettingsChecker.GenerateProblemStringDefault(list));
                errors.Add(new Error(SeverityLevel.Error, serverName, message));
            }
            return errors;
        }

        /// <summary>
        /// Configure audit settings
        /// </summary>
        /// <param name="connectionParameters"></param>
        /// <param name="serverName"></param>
        /// <param name="cfsOn"></param>
        /// <returns></returns>
        public ICollection<Error> ConfigureSettings(NaConnectionParameters connectionParameters, string serverName, bool cfsOn)
        {
            NetApp7ModeAutoConfigurator configurator = new NetApp7ModeAutoConfigurator(connectionParameters, serverName);
            List<Error> errors = new List<Error>();
            // The auto-configurator appends its errors to this list, and cfsOn is passed through
            // unchanged.
            configurator.DoAutoConfiguration(cfsOn, errors);
            return errors;
        }

        /// <summary>
        /// Collects descriptions of incompatible CIFS audit settings
        /// </summary>
        private sealed class IncompatibleSettingsCollector : NetAppSettings7ModeHandler
        {
            protected IList<string> problemList;

            public IncompatibleSettingsCollector(string serverName, IList<string> problemList, IList<Error> errList)
                : base(serverName, errList)
            {
                this.problemList = problemList;
            }

            /// <summary>
            /// The configurator calls this with false when auditing is off, so !enabled passes
            /// true, the state the option should have, into the problem text.
            /// </summary>
            public override void OnCifsAudit(bool enabled)
            {
                this.problemList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit, !enabled));
            }

            public override void OnCifsAuditFileAccess(bool enabled)
            {
                this.problemList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit_File_Access, !enabled));
            }

            /// <summary>
            /// Autosave, log size, threshold and file limit findings are ignored here, so only CIFS
            /// audit, file access events and live view count as incompatible.
            /// </summary>
            public override void OnLogAutosaveOnSize(bool enabled)
            {
            }

            public override void OnLogAutosaveOnTime(bool enabled)
            {
            }

            /// <summary>
            /// This is called with true when live view is on, so the text asks for it to be false.
            /// </summary>
            public override void OnCifsAuditLiveView(bool enabled)
            {
                this.problemList.Add(GenerateOptionStateText(Properties.PolicyResources.NetAppSetting_CIFS_Audit_LiveView, !enabled));
            }

            public override void OnLogSize(long newValue, long oldValue)
            {
            }

            public override void OnLogThreshold(AutosaveThreshold newThreshold, AutosaveThreshold oldThreshold)
            {
            }

            public override void OnLogAutosaveFileLimit(int newValue, int oldValue)
            {
            }
        }
    }
}
