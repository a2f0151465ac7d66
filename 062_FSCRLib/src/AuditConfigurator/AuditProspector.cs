using System;
using System.Collections.Generic;
using FSCRLib.UFunctions;
using LocalPolicyEditor;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Reads the audit configuration of a target machine through different mechanisms.
    /// </summary>
    /// <remarks>
    /// LSA is not to be used for <see cref="AuditPolVersion.Vista"/> and greater versions.
    /// </remarks>
    static class AuditProspector
    {
        /// <summary>
        /// Reads the audit configuration of a local or remote machine through the registry.
        /// </summary>
        /// <param name="computer">NetBIOS name or the IP address of the target machine.
        /// If null or empty, the local machine is assumed.</param>
        /// <param name="auditPolVersion">The version of an OS the target machine runs. If unknown, specify <see cref="AuditPolVersion.Undefined"/></param>
        /// <returns></returns>
        public static AuditCategoryMap GetAuditPolicyViaRegistry(string computer, AuditPolVersion auditPolVersion)
        {
            var cm = new AuditCategoryMap();

            // The restore privilege is requested before reading, because the policy registry data
            // is protected; it is not released in this method.
            PrivilegeCounter.GetInstance().SetPrivileges("SeRestorePrivilege", true);

            List<Guid> guids;

            var reader = new RegistryPolicy(computer, auditPolVersion);
            guids = new List<Guid>();
            // The subcategory indexes run from 0 up to GetMaxSubcategoryIndex exclusive for the
            // given OS version; one GUID is collected per index.
            for (var i = 0; i < AuditPolicyList.GetMaxSubcategoryIndex(auditPolVersion); i++)
            {
                guids.Add(AuditPolicyList.GetSubcategoryByIndex(auditPolVersion, i));
            }

            // Only the subcategories the reader returns go into the map, so the result may hold
            // fewer entries than GUIDs requested.
            foreach (var info in reader.GetAuditSubcategoryInformation(guids.ToArray()))
            {
                cm.Map.Add(new AuditState(info.AuditSubCategoryGuid, info.AuditingInformation));
            }

            return cm;
        }

        /// <summary>
        /// Reads the audit configuration of a local or remote machine through the LSA interface.
        /// </summary>
        /// <param name="computer">NetBIOS name of the target machine.
        /// If null or empty, the local machine is assumed.</param>
        /// <returns></returns>
        public static AuditCategoryMap GetPolicyViaLsa(string computer)
        {
            var cm = new AuditCategoryMap();

            // The policy handle is opened with view-audit access only and is released by the using
            // block.
            using (Policy reader = new Policy(computer, Policy.AccessMask.PolicyViewAuditInformation))
            {
                foreach (var type in reader.AuditEventTypes)
                {
                    var state = reader.GetAuditEventTypeInformation(type);

                    // The numeric value of the event type is used as the category index, so both
                    // lists must keep the same order.
                    cm.Map.Add(new AuditState(AuditPolicyList.GetCategoryByIndex((int) type), state));
                }
            }

            return cm;
        }
    }
}
