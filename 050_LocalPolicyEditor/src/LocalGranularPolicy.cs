/*
 * Applies and queries the system audit policy through AuditSetSystemPolicy and
 * AuditQuerySystemPolicy in Advapi32. A set builds one entry per subcategory, with its category
 * taken from a subcategory-to-category map, and sends the whole batch in one native call. A native
 * failure becomes a Win32Exception built from the last error.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;


    public class LocalGranularPolicy : IGranularPolicy
    {
        /// <summary>
        /// Shared by all instances and created on the first set call.
        /// </summary>
        private static SubcategoryToCategoryMap scToCatMap;

        #region IGranularPolicy Members

        /// <summary>
        /// Every listed subcategory gets the same value. An empty array still calls the native
        /// function with a count of 0.
        /// </summary>
        public virtual void SetAuditSubcategoryInformation(AuditEventOption value, params Guid[] subAudits)
        {
            AuditPolicyInformationCollection infos = new AuditPolicyInformationCollection();


            if (scToCatMap == null)
            {
                scToCatMap = new SubcategoryToCategoryMap();
            }

            foreach (Guid g in subAudits)
            {
                infos.Add(new AUDIT_POLICY_INFORMATION
                {
                    AuditingInformation = value,
                    AuditSubCategoryGuid = g,
                    AuditCategoryGuid = scToCatMap[g]
                });
            }

            if (!AuditSetSystemPolicy(infos, infos.Count))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("Advapi32", SetLastError = true)]
        private static extern bool AuditQuerySystemPolicy(Guid[] auditPolicyGuids, int policyCount, out AuditPolicyInformationCollection auditPolicy);

        [DllImport("Advapi32", SetLastError = true)]
        private static extern bool AuditSetSystemPolicy(AuditPolicyInformationCollection auditPolicy, int policyCount);

        public virtual AuditPolicyInformationCollection GetAuditSubcategoryInformation(params Guid[] subAudits)
        {
            // The out parameter replaces this instance with the marshaled result of the query.
            AuditPolicyInformationCollection temp = AuditPolicyInformationCollection.GetInstance();
            temp.PolicyCount = subAudits.Length;

            if (!AuditQuerySystemPolicy(subAudits, subAudits.Length, out temp))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return temp;
        }

        #endregion
    }
}
