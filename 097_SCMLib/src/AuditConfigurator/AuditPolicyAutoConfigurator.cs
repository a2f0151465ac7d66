using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SCMLib.Impersonation;
using SCMLib.Properties;
using SCMLib.ServerSessions;

namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Applies the required audit policies to one server, refreshes group policy around the
    /// changes, then re-reads the policies and event log settings and reports what is still wrong.
    /// </summary>
    internal class AuditPolicyAutoConfigurator
    {
        private const uint GpUpdateTimeOut = 600u;

        private readonly string serverName;
        private readonly ConfigurationList confList;
        private readonly ConfigurationList lastConfList;
        private readonly bool localMode;
        private readonly NetworkCredential credential;

        public AuditPolicyAutoConfigurator(string serverName, ConfigurationList conf, ConfigurationList lastConf, bool localMode, NetworkCredential credential)
        {
            this.serverName = serverName;
            confList = conf;
            lastConfList = lastConf;
            this.localMode = localMode;
            this.credential = credential;
        }

        /// <summary>
        /// Domain controllers take their audit policy from the domain, so it is only checked there.
        /// Before Vista only the classic logs exist. Returns true when no error was added.
        /// </summary>
        public bool DoAutoConfiguration(bool dcmode, bool isVistaOrLater, IList<Error> errors)
        {
            string target = localMode ? null : serverName;
            var policyConfigurator = new VistaPlusAuditPolicyAutoConfigurator(new AuditPolicyProcessor(target, credential));
            try
            {
                Update();
            }
            catch (Exception ex)
            {
                errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.AuditAutoconfigFailed, serverName, ex.Message)));
                return false;
            }

            bool valid = true;
            if (!dcmode)
            {
                // Policies already required by the last configuration yet found changed are
                // reported after they are written again.
                var refixed = new List<string>();
                valid = policyConfigurator.CheckLocalPolicy(confList.AuditSettings, new PolicyWriter(policyConfigurator, serverName, lastConfList.AuditSettings, refixed, errors));
                if (refixed.Count > 0)
                    errors.Add(new Error(SeverityLevel.Warning, serverName, string.Format(Resources.PoliciesWereFixed, AuditProspector.GenerateProblemStringDefault(refixed))));
            }
            if (!valid)
            {
                try
                {
                    Update();
                }
                catch (Exception ex)
                {
                    errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.AuditAutoconfigFailed, serverName, ex.Message)));
                }
            }

            var stillInvalid = new List<string>();
            policyConfigurator.CheckLocalPolicy(confList.AuditSettings, new PolicyReader(policyConfigurator, serverName, stillInvalid, errors));
            if (stillInvalid.Count > 0)
                errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(dcmode ? Resources.UnableToAutoconfigureAuditOnDC : Resources.PolicyAutoconfigurationFail, AuditProspector.GenerateProblemStringDefault(stillInvalid))));

            var logs = confList.LogSettings.Where(l => isVistaOrLater || l.LogType == LogType.Classic).ToList();
            var logProblems = new List<string>();
            var logConfigurator = new EventLogSettingsConfigurator(serverName, localMode, Funcs.GetPlatformInfo(serverName, localMode), ImpersonateHelper.IsServiceAccount(credential));
            logConfigurator.CheckEventLogPolicy(logs, new LogSettingReader(serverName, logProblems, errors));
            if (logProblems.Count > 0)
                errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.WrongEventLogSettings, AuditProspector.GenerateProblemStringDefault(logProblems))));
            return errors.Count == 0;
        }

        private void Update()
        {
            // A hanging group policy refresh is given up after the timeout.
            new HangingMethodWrapper(DoGPUpdate, GpUpdateTimeOut).Execute();
        }

        private void DoGPUpdate()
        {
            if (localMode)
                LocalPolicyEditor.Policy.LocalMachineGPUpdate(true);
            else
                LocalPolicyEditor.Policy.MachineGPUpdate(serverName, credential, true);
        }

        /// <summary>
        /// Sets each invalid policy to the required options added to the effective ones.
        /// </summary>
        private sealed class PolicyWriter : Handler
        {
            private readonly LocalPolicyConfigurator lpc;
            private readonly string serverName;
            private readonly ICollection<AuditState> lastStates;
            private readonly IList<string> refixed;
            private readonly IList<Error> errors;

            public PolicyWriter(LocalPolicyConfigurator lpc, string serverName, ICollection<AuditState> lastStates, IList<string> refixed, IList<Error> errors)
            {
                this.lpc = lpc;
                this.serverName = serverName;
                this.lastStates = lastStates;
                this.refixed = refixed;
                this.errors = errors;
            }

            public override void OnInvalidPolicy(IList<PolicyCheck> invalidStates)
            {
                foreach (PolicyCheck check in invalidStates)
                {
                    var required = new AuditState(check.Category, check.Requried);
                    try
                    {
                        lpc.SetLocalPolicy(new AuditState(check.Category, check.Requried | check.Effective));
                        if (lastStates.Any(s => s.Category == check.Category && (s.State & check.Requried & ~check.Effective) != 0))
                            refixed.Add(lpc.GeneratePolicyName(required));
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.PolicyAutoconfigurationFailDueToError, lpc.GeneratePolicyName(required), ex.Message)));
                    }
                }
            }

            public override void OnCheckPolicyError(string policyNames, Exception ex)
            {
                errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.PolicyAutoconfigurationFailDueToError, policyNames, ex.Message)));
            }
        }

        /// <summary>
        /// Collects the names of the policies still not as required.
        /// </summary>
        private sealed class PolicyReader : Handler
        {
            private readonly LocalPolicyConfigurator lpc;
            private readonly string serverName;
            private readonly IList<string> invalid;
            private readonly IList<Error> errors;

            public PolicyReader(LocalPolicyConfigurator lpc, string serverName, IList<string> invalid, IList<Error> errors)
            {
                this.lpc = lpc;
                this.serverName = serverName;
                this.invalid = invalid;
                this.errors = errors;
            }

            public override void OnInvalidPolicy(IList<PolicyCheck> invalidStates)
            {
                foreach (PolicyCheck check in invalidStates)
                    invalid.Add(lpc.GeneratePolicyName(new AuditState(check.Category, check.Requried)));
            }

            public override void OnCheckPolicyError(string policyNames, Exception ex)
            {
                errors.Add(new Error(SeverityLevel.Error, serverName, string.Format(Resources.PolicyAutoconfigurationFailDueToError, policyNames, ex.Message)));
            }
        }
    }
}
