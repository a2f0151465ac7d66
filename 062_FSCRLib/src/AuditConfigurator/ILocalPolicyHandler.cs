/*
 * Three handlers react to local audit policy check events. The collection forwards each event to
 * its handlers in order, the reader only records what is missing, and the writer tries to apply
 * the missing audit bits and records what still fails. Reader and writer append to warning and
 * error lists that the caller passes in, so the caller owns those lists and reads them once the
 * check is done. Both report a failed check the same way: an Error entry for the server, plus a
 * trace line.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions;

namespace FSCRLib.AuditConfigurator
{
    public class LocalPolicyHandlerCollection : ILocalPolicyHandler
    {
        private ICollection<ILocalPolicyHandler> handlers;
        public LocalPolicyHandlerCollection(ICollection<ILocalPolicyHandler> handlers)
        {
            // The handlers are copied into a new List, so later changes to the caller's collection
            // do not change which handlers receive events.
            this.handlers = new List<ILocalPolicyHandler>(handlers);
        }

        public void OnInvalidPolicy(AuditState state, AuditState actualState)
        {
            foreach (ILocalPolicyHandler handler in this.handlers)
            {
                handler.OnInvalidPolicy(state, actualState);
            }
        }

        public void OnCheckPolicyError(string policyName, Exception ex)
        {
            foreach (ILocalPolicyHandler handler in this.handlers)
            {
                handler.OnCheckPolicyError(policyName, ex);
            }
        }
    }

    public class LocalPolicyReader : ILocalPolicyHandler
    {
        IList<string> warnings;
        IList<Error> errList;
        string serverName;
        LocalPolicyConfigurator lpc;

        public LocalPolicyReader(LocalPolicyConfigurator lpc, string serverName, IList<string> warnings, IList<Error> errList)
        {
            this.warnings = warnings;
            this.serverName = serverName;
            this.lpc = lpc;
            this.errList = errList;
        }
        public void OnInvalidPolicy(AuditState state, AuditState actualState)
        {
            // State is a bit mask, so this keeps the required bits that are not yet set. For
            // example, required 0b11 with actual 0b01 leaves 0b10, and the name of that remainder
            // becomes the warning.
            AuditState remainState = new AuditState(state.Category, state.State & ~actualState.State);
            this.warnings.Add(this.lpc.GeneratePolicyName(remainState));
        }

        public void OnCheckPolicyError(string policyName, Exception ex)
        {
            string errorFormatter = Properties.Resources.CheckFailedDueToTheFollowingError;

            this.errList.Add(new Error(SeverityLevel.Error, serverName, string.Format(errorFormatter, policyName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, policyName, ex);
        }
    }

    public class LocalPolicyWriter : ILocalPolicyHandler
    {
        IList<Error> errList;
        string serverName;
        LocalPolicyConfigurator lpc;
        IList<string> warnList;
        ICollection<AuditState> errorOnConfig;

        public LocalPolicyWriter(LocalPolicyConfigurator lpc, string serverName, ICollection<AuditState> errorOnConfig, IList<string> warnList, IList<Error> errList)
        {
            this.serverName = serverName;
            this.lpc = lpc;
            this.errorOnConfig = errorOnConfig;
            this.warnList = warnList;
            this.errList = errList;
        }
        public void OnInvalidPolicy(AuditState state, AuditState actualState)
        {
            AuditState remainState = new AuditState(state.Category, state.State & ~actualState.State);
            // The union keeps the bits that are already set and adds the required ones. For
            // example, required 0b10 with actual 0b01 writes 0b11.
            AuditState configurationState = new AuditState(state.Category, state.State | actualState.State);

            try
            {
                this.lpc.SetLocalPolicy(configurationState);

                // After a successful write, a warning is added only for remaining bits that also
                // appear in errorOnConfig entries of the same category. A policy the caller did
                // not list is fixed silently.
                if (GetCandidate(remainState).State != 0)
                {
                    this.warnList.Add(lpc.GeneratePolicyName(remainState));
                }
            }
            catch (Exception ex)
            {
                // On failure the error names the full required state, not just the missing bits,
                // and the method returns without adding a warning.
                string policyName = this.lpc.GeneratePolicyName(state);
                string errorFormatter = Properties.Resources.PolicyAutoconfigurationFailDueToError;

                this.errList.Add(new Error(SeverityLevel.Error, serverName, string.Format(errorFormatter, policyName, ex.Message)));
                Tracer.TraceFormatInfo(errorFormatter, policyName, ex);
                return;
            }
        }

        /// <summary>
        /// Each errorOnConfig entry with a matching category ORs its overlap with the given state
        /// into the result. Entries of other categories add no bits.
        /// </summary>
        private AuditState GetCandidate(AuditState state)
        {
            AuditState result = new AuditState();
            result.Category = state.Category;
            foreach (AuditState configuredState in this.errorOnConfig)
            {
                if (configuredState.Category == state.Category)
                {
                    result.State |= state.State & configuredState.State;
                }
            }
            return result;
        }

        public void OnCheckPolicyError(string policyName, Exception ex)
        {
            string errorFormatter = Properties.Resources.CheckFailedDueToTheFollowingError;

            this.errList.Add(new Error(SeverityLevel.Error, serverName, string.Format(errorFormatter, policyName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, policyName, ex);
        }
    }
}
