using System;
using System.Collections.Generic;

namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Receives what a policy check finds: the policies that are not as required, or the error
    /// that stopped the check.
    /// </summary>
    public abstract class Handler
    {
        public abstract void OnInvalidPolicy(IList<PolicyCheck> invalidStates);

        public abstract void OnCheckPolicyError(string policyNames, Exception ex);
    }

    /// <summary>
    /// Checks and sets the audit policy of a computer for a set of audit states.
    /// </summary>
    internal abstract class LocalPolicyConfigurator
    {
        public abstract string GeneratePolicyName(AuditState state);

        public abstract void SetLocalPolicy(params AuditState[] states);

        public abstract bool CheckLocalPolicy(ICollection<AuditState> states, Handler errorCallbackDelegate);
    }
}
