/*
 * Reads and writes whole legacy audit categories through the LSA policy object of a named server,
 * or of the local machine when the name is null. Each read or write opens its own Policy handle
 * with only the access it needs and disposes it afterwards. CheckLocalPolicy walks the required
 * states and reports mismatches and read failures to the supplied handler.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using LocalPolicyEditor;
using Microsoft.Win32;

namespace FSCRLib.AuditConfigurator.Windows
{
    public class LegacyAuditPolicyAutoConfigurator : LocalPolicyConfigurator
    {
        private string serverName;

        public LegacyAuditPolicyAutoConfigurator(string serverName)
        {
            this.serverName = serverName;
        }

        #region LocalPolicyConfigurator Members

        override public string GeneratePolicyName(AuditState state)
        {
            return AuditSettingsChecker.GeneratePolicyUiName(state);
        }

        override public bool CheckLocalPolicy(System.Collections.Generic.ICollection<AuditState> auditSettings, ILocalPolicyHandler validator)
        {
            // A policy whose read throws is reported through OnCheckPolicyError and skipped, so it
            // does not turn the result false. Only mismatches do, after OnInvalidPolicy has been
            // called.
            bool result = true;

            foreach (AuditState state in auditSettings)
            {
                // This preset keeps a usable name for the error report if GeneratePolicyName
                // itself throws.
                string policyName = state.Category.ToString();
                bool checkResult = true;
                AuditState actualState = state;
                try
                {
                    policyName = GeneratePolicyName(state);
                    checkResult = this.IsLocalPolicyOK(state, out actualState);
                }
                catch (Exception ex)
                {
                    validator.OnCheckPolicyError(policyName, ex);
                    continue;
                }
                if (!checkResult)
                {
                    validator.OnInvalidPolicy(state, actualState);
                    result = false;
                }
            }
            return result;
        }

        override public void SetLocalPolicy(AuditState state)
        {
            AuditEventType type;

            string policyName = state.Category.ToString();
            using (Policy policy = new Policy(serverName, Policy.AccessMask.ViewAudits | Policy.AccessMask.SetAuditRequirements))
            {
                // The event type is the category's index in CategoryList, so that list's order
                // must match AuditEventType.
                type = (AuditEventType)AuditPolicyList.CategoryList.IndexOf(state.Category);
                AuditEventOption option = state.State;
                policyName = AuditPolicyList.GetCategoryNameByCategory(state.Category);
                this.SetLocalPolicy(policy, type, option);
            }
        }

        private void SetLocalPolicy(Policy policy, AuditEventType type, AuditEventOption option)
        {
            policy.SetAuditEventTypeInformation(type, option);
        }

        /// <summary>
        /// A policy is OK when every required bit is already set, and extra bits are allowed. For
        /// example, requiring Success when Success and Failure are set passes. Requiring Success
        /// and Failure when only Success is set fails, and actualState then carries Success.
        /// </summary>
        protected override bool IsLocalPolicyOK(AuditState state, out AuditState actualState)
        {
            AuditEventType type;

            string policyName = state.Category.ToString();
            using (Policy policy = new Policy(serverName, Policy.AccessMask.ViewAudits))
            {
                type = (AuditEventType)AuditPolicyList.CategoryList.IndexOf(state.Category);
                policyName = AuditPolicyList.GetCategoryNameByCategory(state.Category);

                actualState = new AuditState();
                actualState.Category = state.Category;
                actualState.State = policy.GetAuditEventTypeInformation(type);
                return (actualState.State & state.State) == state.State;
            }
        }
        #endregion
    }
}
