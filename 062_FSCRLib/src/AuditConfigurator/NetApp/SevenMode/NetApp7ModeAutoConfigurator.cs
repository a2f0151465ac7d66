/*
 * Automatically configures 7-mode NetApp audit settings for one server. It refreshes group policy,
 * then checks the settings with a reader that lists problems and a writer that applies changes. If
 * that check returns false, group policy is refreshed again. A second, read-only check then finds
 * what is still wrong. Problems that are no longer present count as fixed, and they are reported
 * as an error only when the caller asks for that.
 */
using System;
using System.Collections.Generic;

using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator.NetApp.SevenMode
{
    public class NetApp7ModeAutoConfigurator
    {
        private NaConnectionParameters nacp;
        private NetAppSettings7ModeConfigurator configurator;
        private string serverName;

        public NetApp7ModeAutoConfigurator(NaConnectionParameters nacp, string serverName)
        {
            this.nacp = nacp;
            this.serverName = serverName;
            this.configurator = new NetAppSettings7ModeConfigurator(nacp, serverName);
        }

        /// <summary>
        /// Returns true only when errList is empty at the end, so entries already in the caller's
        /// list also make it false.
        /// </summary>
        public bool DoAutoConfiguration(bool errorOnReconfigured, IList<Error> errList)
        {
            try
            {
                this.UpdateGroupPolicy();
            }
            catch (Exception ex)
            {
                string errorFormatter = FSCRLib.Properties.Resources.GroupPolicyUpdateFailed;

                errList.Add(new Error(SeverityLevel.Warning, this.serverName, string.Format(errorFormatter, ex.Message)));
                Tracer.TraceFormatInfo(errorFormatter, ex);
                // If the first group policy update fails, a warning is recorded and no check is
                // attempted.
                return false;
            }


            List<string> problemList = new List<string>();
            bool ret = true;
            // The reader and the writer see the same events; the reader fills problemList with
            // what was wrong before the writer acted.
            NetAppSettings7ModeHandlerColection handlers = new NetAppSettings7ModeHandlerColection(
                            new NetAppSettings7ModeReader(this.serverName, problemList, errList),
                            new NetAppSettings7ModeWriter(this.nacp, this.serverName, errList));
            ret &= this.configurator.CheckSettings(handlers);

            // A false check result triggers a second group policy update. A failure there is only
            // recorded and does not stop the flow.
            if (!ret)
            {
                try
                {
                    this.UpdateGroupPolicy();
                }
                catch (Exception ex)
                {
                    string errorFormatter = FSCRLib.Properties.Resources.GroupPolicyUpdateFailed;

                    errList.Add(new Error(SeverityLevel.Warning, this.serverName, string.Format(errorFormatter, ex.Message)));
                    Tracer.TraceFormatInfo(errorFormatter, ex);
                }
            }

            List<string> failed = new List<string>();
            CheckAutoConfiguredPolicyAttempt(failed, errList);
            // Problems that the re-check still finds are removed, leaving only those that were
            // fixed. For example, if A and B were found and B remains, only A is reported as
            // reconfigured.
            foreach (string failedElement in failed)
            {
                problemList.Remove(failedElement);
            }

            if (errorOnReconfigured && problemList.Count != 0)
            {
                string errorStr = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.PoliciesWereFixed,
                                Windows.AuditSettingsChecker.GenerateProblemStringDefault(problemList));
                errList.Add(new Error(SeverityLevel.Error, this.serverName, errorStr));
            }

            return (errList.Count == 0);
        }

        /// <summary>
        /// Re-reads the settings with a reader alone, adds one summary warning for anything still
        /// wrong, and copies those problem names into warningList.
        /// </summary>
        private bool CheckAutoConfiguredPolicyAttempt(IList<string> warningList, IList<Error> errList)
        {
            List<string> problemList = new List<string>();
            configurator.CheckSettings(new NetAppSettings7ModeReader(this.serverName, problemList, errList));

            if (problemList.Count > 0)
            {
                string errorStr = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.PolicyAutoconfigurationFail,
                                Windows.AuditSettingsChecker.GenerateProblemStringDefault(problemList));
                errList.Add(new Error(SeverityLevel.Warning, this.serverName, errorStr));

                foreach (string errElement in problemList)
                {
                    warningList.Add(errElement);
                }
            }

            return (errList.Count == 0);
        }

        private void UpdateGroupPolicy()
        {

            NaCommandInvoker invoker = new NaCommandInvoker(this.nacp);
            NaOptionManager options = new NaOptionManager(this.nacp);

            // The gpupdate command runs only when the option named by NavSupportEnabled is on. Any
            // exception it raises reaches the caller's catch blocks.
            if (options.GetBooleanOption(NetAppSettings7ModeConfigurator.NavSupportEnabled))
            {
                invoker.InvokeSystemCommand("cifs.gpupdate.filerconfig", new string[] { "file_config" }).CheckStatus();
            }
        }

    }
}
