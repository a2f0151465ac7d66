/*
 * Checks a Celerra file system's Security event log retention and its Object Access audit policy,
 * and returns any problems as warnings. The constructor turns the report options into the audit
 * outcomes the policy must have. CheckSettings then runs two passes: a retention check through
 * CelerraSettingsConfigurator and a local-policy check through CelerraAuditPolicyConfigurator.
 * Each pass gets its own Handler, which gathers problem names in a list of its own and appends
 * check failures straight to the errors list that both passes share.
 */
using System;
using System.Collections.Generic;
using System.Security;

using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.ServerSessions;
using LocalPolicyEditor;

using PoliciesOptions = LocalPolicyEditor.AuditEventOption;

namespace FSCRLib.AuditConfigurator.Celerra
{
    class CelerraAuditSettingsChecker
    {
        /// <summary>
        /// Outcomes expected for the Object Access category. Set once in the constructor and read
        /// by ExpectedSettings; stays 0 (no outcome) when none of the flags below is set.
        /// </summary>
        PoliciesOptions _policiesOptions;

        public CelerraAuditSettingsChecker(FSCRLib.TaskInfo.ReportOptions reportOptions)
        {
            // Either flag in each pair is enough. Example: May_change alone gives Successes;
            // adding Non_ownership also sets Failures, giving Successes|Failures.
            if ((reportOptions & (FSCRLib.TaskInfo.ReportOptions.May_change | FSCRLib.TaskInfo.ReportOptions.Access_attempt)) > 0)
                _policiesOptions |= PoliciesOptions.Successes;
            if ((reportOptions & (FSCRLib.TaskInfo.ReportOptions.Non_ownership | FSCRLib.TaskInfo.ReportOptions.May_change_or_read)) > 0)
                _policiesOptions |= PoliciesOptions.Failures;
        }

        /// <summary>
        /// Serves both passes, as the retention callbacks and as the local-policy callbacks. It
        /// fills the lists supplied by CheckSettings in place, so the caller reads the results
        /// after the check call returns.
        /// </summary>
        class Handler : ICelerraSettingsHandler, ILocalPolicyHandler
        {
            protected IList<string> _incorrectSettings;
            protected string _fsId;
            protected IList<Error> _errors;

            public Handler(string fsId, IList<string> incorrectSettings, IList<Error> errors)
            {
                _incorrectSettings = incorrectSettings;
                _fsId = fsId;
                _errors = errors;
            }

            public void OnInvalidRetention(bool allowOverWrite, uint actualRetention, bool autoArchiving)
            {
                // The formatted retention only reaches the trace; the list entry names the
                // Security log without the value. 0 stays "0", uint.MaxValue uses the MaxRetention
                // text, and other values are seconds shown as days: 604800 gives 7.
                string stringValue = actualRetention.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (actualRetention == uint.MaxValue)
                    stringValue = FSCRLib.Properties.Resources.MaxRetention;
                else if (actualRetention > 0)
                    stringValue = Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture, FSCRLib.Properties.Resources.RetentionInDays, ((float)actualRetention / 86400));
                Tracer.TraceFormatInfo("OnInvalidRetention : AllowOverWriteEvent - {0}, retention - {1}", allowOverWrite ? "Yes" : "No", stringValue);
                _incorrectSettings.Add(Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture, FSCRLib.Properties.Resources.EventLogRetentionPolicy, new object[] { FSCRLib.Properties.Resources.EventLogName_Security }));
            }

            public void OnInvalidPolicy(AuditState realState, AuditState expectedState)
            {
                // Keeps only the bits that are set but not expected. Example: real
                // Successes|Failures against expected Successes leaves Failures, so the UI name
                // lists only the surplus.
                AuditState incorrectState = new AuditState(realState.Category, realState.State & ~expectedState.State);
                _incorrectSettings.Add(AuditSettingsChecker.GeneratePolicyUiName(incorrectState));
            }

            public void OnCheckRetentionError(string regPath, System.Exception ex)
            {
                string msg = FSCRLib.Properties.Resources.EventLogRetentionPolicyCheckFailed;
                Tracer.TraceFormatInfo(msg, new object[] { regPath, ex });
                // A failed check is recorded as a warning for this file system, not rethrown, so
                // the policy pass still runs.
                _errors.Add(new Error(SeverityLevel.Warning, _fsId, Funcs.Formatter(msg, regPath, ex.Message)));
            }

            public void OnCheckPolicyError(string policyName, System.Exception ex)
            {
                string msg = FSCRLib.Properties.Resources.CheckFailedDueToTheFollowingError;
                Tracer.TraceFormatInfo(msg, new object[] { policyName, ex });
                _errors.Add(new Error(SeverityLevel.Warning, _fsId, string.Format(msg, policyName, ex.Message)));
            }
        }

        /// <summary>
        /// Every entry added here or by the handlers has Warning severity; an empty collection
        /// means both passes found nothing.
        /// </summary>
        public ICollection<Error> CheckSettings(string fsId, bool isVdm)
        {
            IList<Error> errors = new List<Error>();

            CelerraSettingsConfigurator celerraConfigurator = new CelerraSettingsConfigurator(fsId);

            {
                IList<string> wrongSettings = new List<string>();
                celerraConfigurator.CheckSettings(new Handler(fsId, wrongSettings, errors));
                // All retention problems are folded into a single warning message.
                if (wrongSettings.Count > 0)
                {
                    string strError = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.WrongEventLogSettings,
                        AuditSettingsChecker.GenerateProblemStringDefault(wrongSettings));
                    errors.Add(new Error(SeverityLevel.Warning, fsId, strError));
                }
            }
            IList<string> incorrectSettings = new List<string>();
            CelerraAuditPolicyConfigurator policyConfigurator = new CelerraAuditPolicyConfigurator(fsId, isVdm);
            policyConfigurator.CheckLocalPolicy(ExpectedSettings(), new Handler(fsId, incorrectSettings, errors));
            if (incorrectSettings.Count > 0)
            {
                string strError = Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.AuditWarning,
                    AuditSettingsChecker.GenerateProblemStringDefault(incorrectSettings));
                errors.Add(new Error(SeverityLevel.Warning, fsId, strError));
            }
            return errors;
        }

        ICollection<AuditState> ExpectedSettings()
        {
            AuditState state = new AuditState();

            List<AuditState> result = new List<AuditState>();

            // Only this one category is checked, and its State comes from the constructor's flags.
            state.Category = AuditPolicyList.GetCategoryByCategoryName("Object Access");
            state.State = _policiesOptions;
            result.Add(state);

            return result;
        }
    }
}
