using System;
using System.Collections.Generic;

namespace SCMLib.AuditConfigurator
{
    public interface IAuditPolicyProcessor
    {
        IEnumerable<AuditState> ReadEffectivePolicies(IEnumerable<Guid> policyIds);
        bool LocalPolicyExists();
        bool SupportCSVPolicy { get; }
        IEnumerable<PolicyCheck> GetPolicySource(IEnumerable<PolicyCheck> requiredStates);
        void SetLocalPolicies(IEnumerable<AuditState> requiredStates);
    }
}
