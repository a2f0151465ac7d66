/*
 * Runs the clustered-mode NetApp audit check for one server and returns the problems as a list of
 * errors. A version below the configurator's minimum adds an Error but does not stop the check.
 * The private handler collects option warnings into a local list while error reports go straight
 * into the error list. At the end, all warnings are merged into one Error entry.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.NetApp.CMode
{
    class NetAppAuditSettingsCModeChecker
    {
        private FSCRLib.TaskInfo.ReportOptions reportOptions;

        public NetAppAuditSettingsCModeChecker(FSCRLib.TaskInfo.ReportOptions reportOptions)
        {
            this.reportOptions = reportOptions;
        }

        /// <summary>
        /// Option labels that are written into the warning text.
        /// </summary>
        internal const string AuditOption = "Auditing state";
        internal const string AuditFileOps = "Categories of Events to Audit: file-ops";

        public ICollection<Error> CheckSettings(FSCRLib.NetAppFunctions.Helper.NonSdk.NaConnectionParameters nacp, string serverName, Version version)
        {
            NetAppSettingsCModeConfigurator configurator = new NetAppSettingsCModeConfigurator(nacp, serverName);
            List<Error> errList = new List<Error>();
            List<string> warnings = new List<string>();

            // Version comparison: for example, 8.0 is below 8.1 and gets the error, yet the
            // settings are still checked afterwards.
            if (version < NetAppSettingsCModeConfigurator.MinimalSupportedVersion)
            {
                errList.Add(new Error(SeverityLevel.Error,
                                            serverName,
                                            Funcs.CurrentCultureFormatter(Properties.Resources.CDotVersionTooLow, version, NetAppSettingsCModeConfigurator.MinimalSupportedVersion)));
            }

            configurator.CheckSettings(new EventHandler(serverName, warnings, errList));

            // Several warnings become a single Error through the shared problem-string formatter,
            // so the caller sees one entry per server.
            if (warnings.Count > 0)
            {
                string warning = Funcs.CurrentCultureFormatter(Properties.Resources.NetAppIncompatibleConfig,
                                                                Windows.AuditSettingsChecker.GenerateProblemStringDefault(warnings));
                errList.Add(new FSCRLib.ServerSessions.Error(SeverityLevel.Error, serverName, warning));
            }

            return errList;
        }

        private sealed class EventHandler : NetAppSettingsCModeHandler
        {
            protected IList<string> warnings;

            public EventHandler(string serverName, IList<string> warnings, IList<FSCRLib.ServerSessions.Error> errList)
                : base(serverName, errList)
            {
                this.warnings = warnings;
            }

            /// <summary>
            /// Each audit callback adds one warning line. These lines are merged into a single
            /// error once the check is done.
            /// </summary>
            public override void OnVServerAudit(bool state)
            {
                warnings.Add(GenerateOptionStateText(NetAppAuditSettingsCModeChecker.AuditOption, !state));
            }

            public override void OnVServerAuditFileOps(bool state)
            {
                warnings.Add(GenerateOptionStateText(NetAppAuditSettingsCModeChecker.AuditFileOps, !state));
            }

            /// <summary>
            /// Rotation size and limit callbacks add nothing, so log rotation never produces a
            /// warning in this check.
            /// </summary>
            public override void OnRotateLogSize(Int64 value, Int64 requiredValue)
            {                
            }

            public override void OnRotateLimit(int value, int requiredValue)
            {             
            }
        }
    }
}
