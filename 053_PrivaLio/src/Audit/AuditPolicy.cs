using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;

namespace PrivaLio.Audit
{
    /// <summary>
    /// Class for work with system audit policy stored in registry
    /// </summary>
    public class AuditPolicy : Policy
    {
        /// <summary>
        /// Enumeration of subauditing types
        /// </summary>
        public enum SubauditEventType
        {
            /// <summary>
            /// Security State Change subauditing type
            /// </summary>
            System_SecurityStateChange = 0,

            /// <summary>
            /// Security System Extension subauditing type
            /// </summary>
            System_SecuritySubsystemExtension,

            /// <summary>
            /// System Integrity subauditing type
            /// </summary>
            System_Integrity,

            /// <summary>
            /// IPSec Driver Events subauditing type
            /// </summary>
            System_IPSecDriverEvents,

            /// <summary>
            /// Other System Events subauditing type
            /// </summary>
            System_Others,

            /// <summary>
            /// Logon subauditing type
            /// </summary>
            Logon_Logon,

            /// <summary>
            /// Logoff subauditing type
            /// </summary>
            Logon_Logoff,

            /// <summary>
            /// Account Lockout subauditing type
            /// </summary>
            Logon_AccountLockout,

            /// <summary>
            /// IPSec Main Mode subauditing type
            /// </summary>
            Logon_IPSecMainMode,

            /// <summary>
            /// IPSec Quick Mode subauditing type
            /// </summary>
            Logon_IPSecQuickMode,

            /// <summary>
            /// IPSec User Mode subauditing type
            /// </summary>
            Logon_IPSecUserMode,

            /// <summary>
            /// Special Logon subauditing type
            /// </summary>
            Logon_SpecialLogon,

            /// <summary>
            /// Other Logon/Logoff Events subauditing type
            /// </summary>
            Logon_Others,

            /// <summary>
            /// File System subauditing type
            /// </summary>
            ObjectAccess_FileSystem,

            /// <summary>
            /// Registry subauditing type
            /// </summary>
            ObjectAccess_Registry,

            /// <summary>
            /// Kernel Object subauditing type
            /// </summary>
            ObjectAccess_Kernel,

            /// <summary>
            /// SAM subauditing type
            /// </summary>
            ObjectAccess_Sam,

            /// <summary>
            /// Certification System subauditing type
            /// </summary>
            ObjectAccess_CertificationServices,

            /// <summary>
            /// Application Generated subauditing type
            /// </summary>
            ObjectAccess_ApplicationGenerated,

            /// <summary>
            /// Handle subauditing type
            /// </summary>
            ObjectAccess_Handle,

            /// <summary>
            /// Share subauditing type
            /// </summary>
            ObjectAccess_Share,

            /// <summary>
            /// Filtering Platform Packet Drop subauditing type
            /// </summary>
            ObjectAccess_FirewallPacketDrops,

            /// <summary>
            /// Filtering Platform Connection subauditing type
            /// </summary>
            ObjectAccess_FirewallConnection,

            /// <summary>
            /// Other Object Access Events subauditing type
            /// </summary>
            ObjectAccess_Other,

            /// <summary>
            /// Sensitive Privilege subauditing type
            /// </summary>
            PrivilegeUse_Sensitive,

            /// <summary>
            /// Non Sensitive Privilege subauditing type
            /// </summary>
            PrivilegeUse_NonSensitive,

            /// <summary>
            /// Other Privilege/Use Events subauditing type
            /// </summary>
            PrivilegeUse_Others,

            /// <summary>
            /// Process Creation subauditing type
            /// </summary>
            DetailedTracking_ProcessCreation,

            /// <summary>
            /// Process Termination subauditing type
            /// </summary>
            DetailedTracking_ProcessTermination,

            /// <summary>
            /// DPAPI Activity subauditing type
            /// </summary>
            DetailedTracking_DpapiActivity,

            /// <summary>
            /// RPC Call subauditing type
            /// </summary>
            DetailedTracking_RpcCall,

            /// <summary>
            /// Audit Policy Change subauditing type
            /// </summary>
            PolicyChange_AuditPolicy,

            /// <summary>
            /// Authentication Policy Change subauditing type
            /// </summary>
            PolicyChange_AuthenticationPolicy,

            /// <summary>
            /// Authorization Policy Change subauditing type
            /// </summary>
            PolicyChange_AuthorizationPolicy,

            /// <summary>
            /// MPSSVC Rule Policy Change subauditing type
            /// </summary>
            PolicyChange_MpsscvRulePolicy,

            /// <summary>
            /// Filtering Platform Policy Change subauditing type
            /// </summary>
            PolicyChange_WfpIPSecPolicy,

            /// <summary>
            /// Other Policy Change Events subauditing type
            /// </summary>
            PolicyChange_Others,

            /// <summary>
            /// User Account Management subauditing type
            /// </summary>
            AccountManagement_UserAccount,

            /// <summary>
            /// Computer Account Management subauditing type
            /// </summary>
            AccountManagement_ComputerAccount,

            /// <summary>
            /// Security Group Management subauditing type
            /// </summary>
            AccountManagement_SecurityGroup,

            /// <summary>
            /// Distribution Group Account Management subauditing type
            /// </summary>
            AccountManagement_DistributionGroup,

            /// <summary>
            /// Application Group Account Management subauditing type
            /// </summary>
            AccountManagement_ApplicationGroup,

            /// <summary>
            /// Other Account Management Events subauditing type
            /// </summary>
            AccountManagement_Others,

            /// <summary>
            /// Directory Service Access subauditing type
            /// </summary>
            DSAccess_DSAccess,

            /// <summary>
            /// Directory Service Changes subauditing type
            /// </summary>
            DsAccess_AdAuditChanges,

            /// <summary>
            /// Directory Service Replication subauditing type
            /// </summary>
            Ds_Replication,

            /// <summary>
            /// Detailed Directory Service Replication subauditing type
            /// </summary>
            Ds_DetailedReplication,

            /// <summary>
            /// Credential Validation subauditing type
            /// </summary>
            AccountLogon_CredentialValidation,

            /// <summary>
            /// Kerberos subauditing type
            /// </summary>
            AccountLogon_Kerberos,

            /// <summary>
            /// Other Account Logon Events subauditing type
            /// </summary>
            AccountLogon_Others,

            /// <summary>
            /// Kerberos Credentials Validator subauditing type
            /// </summary>
            AccountLogon_KerbCredentialValidation,

            /// <summary>
            /// Network Policy Server/RADIUS subauditing type
            /// </summary>
            Logon_NPS,

            /// <summary>
            /// Incorrect subauditing GUID
            /// </summary>
            IncorrectGUID
        }

        /// <summary>
        /// Read straight from native memory with PtrToStructure, so the field order and types must
        /// match the native record: a GUID, a 32-bit option value, then a GUID. AuditEventOption is
        /// an int, which matches the 32-bit field.
        /// </summary>
        private struct AuditRecord
        {
            public Guid CategoryGuid;
            public AuditEventOption AuditOption;
            public Guid SubcategoryGuid;
        }

        /// <summary>
        /// Keyed by the string form of the GUID, and the comparison is ordinal and case-sensitive.
        /// </summary>
        private Dictionary<string, SubauditEventType> subauditingTypeGUIDs;

        /// <summary>
        /// Gets the state of the audit policy.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="desiredAccess">The desired access.</param>
        public AuditPolicy(string systemName, AccessMask desiredAccess)
            : base(systemName, desiredAccess)
        {
            // Runs after the base constructor has opened the policy handle; if that open fails,
            // the exception is thrown before this line is reached.
            InitializeSubauditingTypeGUIDs();
        }

        #region stuff

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool AuditEnumerateSubCategories(
            IntPtr AuditSystemPolicy,
            bool RetrieveAllSubCategories,
            out IntPtr AuditSubCategoryGuids,
            ref uint SubCategoryCount
            );

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool AuditQuerySystemPolicy(
            IntPtr SubCategoryGuids,
            uint SubCategoryCount,
            out IntPtr AuditPolicy
        );

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void AuditFree(IntPtr AuditSystemPolicy);

        #endregion

        /// <summary>
        /// Gets audit policy subaudititing stored in registry.
        /// </summary>
        /// <returns>Dictionary, containing key-value pairs with subauditing type and subauditing option</returns>
        /// <exception cref="System.Exception">Error Reading Management Data from MS API.</exception>
        public Dictionary<SubauditEventType, AuditEventOption> GetSubauditEventTypeInformation()
        {
            Dictionary<SubauditEventType, AuditEventOption> auditOptions = new Dictionary<SubauditEventType, AuditEventOption>();

            IntPtr pointerToAuditPolicy = IntPtr.Zero;
            IntPtr pointerToSubcategoryGUIDs = IntPtr.Zero;
            GCHandle unmanagedSubcategoryGUIDs = new GCHandle();

            try
            {
                uint subcategoryCount = 0;
                int i;
                // A null policy pointer together with true asks for the subcategories of every
                // category. The count and a native buffer of GUIDs come back, and that buffer is
                // freed in the finally block.
                if (!AuditEnumerateSubCategories(IntPtr.Zero, true, out pointerToSubcategoryGUIDs, ref subcategoryCount))
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

                // The GUIDs are copied into a managed array so it can be pinned and passed back to
                // AuditQuerySystemPolicy.
                Guid[] subcategoryGUIDs = new Guid[subcategoryCount];
                for (i = 0; i < subcategoryCount; i++)
                {
                    // Each GUID is 16 bytes, so element 3 is read from offset 48.
                    subcategoryGUIDs[i] = (Guid)Marshal.PtrToStructure(
                        IntPtr.Add(pointerToSubcategoryGUIDs, i * Marshal.SizeOf(typeof(Guid))),
                        typeof(Guid));
                }

                // Pinned so the GC cannot move the array during the native call; the pin is
                // released in the finally block.
                unmanagedSubcategoryGUIDs = GCHandle.Alloc(subcategoryGUIDs, GCHandleType.Pinned);
                if (!AuditQuerySystemPolicy(unmanagedSubcategoryGUIDs.AddrOfPinnedObject(), subcategoryCount, out pointerToAuditPolicy))
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

                for (i = 0; i < subcategoryCount; i++)
                {
                    // The stride is computed from the marshalled size of AuditRecord rather than
                    // written out, so it follows any change to that struct's layout.
                    AuditRecord policyInformation =
                        (AuditRecord)Marshal.PtrToStructure(
                            IntPtr.Add(pointerToAuditPolicy, i * Marshal.SizeOf(typeof(AuditRecord))),
                            typeof(AuditRecord));
                    // Records whose GUID is not in the table are dropped. The result can therefore
                    // hold fewer entries than subcategoryCount, and it never contains
                    // IncorrectGUID.
                    SubauditEventType subauditEventType = GetSubauditEventTypeFromGUID(policyInformation.CategoryGuid);
                    if (subauditEventType != SubauditEventType.IncorrectGUID)
                        auditOptions[subauditEventType] = policyInformation.AuditOption;
                }

                return auditOptions;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                // The original exception is kept as InnerException. Its message is appended
                // directly, with no separator.
                throw new Exception("Error Reading Management Data from MS API." + ex.Message, ex);
            }
            finally
            {
                // Cleanup runs in reverse order of acquisition and checks each resource
                // separately, so a failure partway through still releases whatever was obtained.
                // An exception thrown while freeing replaces any exception already in flight.
                if (unmanagedSubcategoryGUIDs.IsAllocated)
                    unmanagedSubcategoryGUIDs.Free();

                if (pointerToAuditPolicy != IntPtr.Zero)
                    AuditFree(pointerToAuditPolicy);

                if (pointerToSubcategoryGUIDs != IntPtr.Zero)
                    Marshal.ThrowExceptionForHR(LsaNtStatusToWinError(LsaFreeMemory(pointerToSubcategoryGUIDs)));
            }
        }

        /// <overloads>
        /// Checks if specified state of subauditing type if set in audit policy stored in registry.
        /// </overloads>
        /// <summary>
        /// Checks if specified state of subauditing type if set in audit policy stored in registry.
        /// </summary>
        /// <param name="auditType">Type of the audit.</param>
        /// <param name="state">State of the subaudit.</param>
        /// <returns>
        /// 	<c>true</c> if state of auditing policy is set, <c>false</c> otherwise.
        /// </returns>
        /// <exception cref="System.Exception">Error Reading Management Data from MS API.</exception>
        public bool CheckSubauditState(SubauditEventType auditType, AuditEventOption state)
        {
            // Reads the whole policy from the system on every call and throws the wrapped
            // exception on failure.
            Dictionary<SubauditEventType, AuditEventOption> subauditOptions = GetSubauditEventTypeInformation();
            if (subauditOptions.ContainsKey(auditType))
                if ((subauditOptions[auditType] & state) == state)
                    return true;
            return false;
        }

        #region auxiliary functions

        private SubauditEventType GetSubauditEventTypeFromGUID(Guid subauditingGUID)
        {
            string sGuid = subauditingGUID.ToString();
            if (subauditingTypeGUIDs.ContainsKey(sGuid))
                return subauditingTypeGUIDs[sGuid];
            return SubauditEventType.IncorrectGUID;
        }

        /// <summary>
        /// Every enum member except IncorrectGUID needs an entry here, and adding a member means
        /// adding its key. The indexer silently overwrites a duplicate key. The order of entries
        /// does not matter.
        /// </summary>
        private void InitializeSubauditingTypeGUIDs()
        {
            subauditingTypeGUIDs = new Dictionary<string, SubauditEventType>();
            subauditingTypeGUIDs["{0CCE9210-69AE-11D9-BED3-505054503030}"] = SubauditEventType.System_SecurityStateChange;
            subauditingTypeGUIDs["{0CCE9211-69AE-11D9-BED3-505054503030}"] = SubauditEventType.System_SecuritySubsystemExtension;
            subauditingTypeGUIDs["{0CCE9212-69AE-11D9-BED3-505054503030}"] = SubauditEventType.System_Integrity;
            subauditingTypeGUIDs["{0CCE9213-69AE-11D9-BED3-505054503030}"] = SubauditEventType.System_IPSecDriverEvents;
            subauditingTypeGUIDs["{0CCE9214-69AE-11D9-BED3-505054503030}"] = SubauditEventType.System_Others;
            subauditingTypeGUIDs["{0CCE9215-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_Logon;
            subauditingTypeGUIDs["{0CCE9216-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_Logoff;
            subauditingTypeGUIDs["{0CCE9217-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_AccountLockout;
            subauditingTypeGUIDs["{0CCE9218-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_IPSecMainMode;
            subauditingTypeGUIDs["{0CCE9219-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_IPSecQuickMode;
            subauditingTypeGUIDs["{0CCE921A-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_IPSecUserMode;
            subauditingTypeGUIDs["{0CCE921B-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_SpecialLogon;
            subauditingTypeGUIDs["{0CCE9249-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Logon_Others;
            subauditingTypeGUIDs["{0CCE921D-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_FileSystem;
            subauditingTypeGUIDs["{0CCE921E-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Registry;
            subauditingTypeGUIDs["{0CCE921F-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Kernel;
            subauditingTypeGUIDs["{0CCE9220-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Sam;
            subauditingTypeGUIDs["{0CCE9221-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_CertificationServices;
            subauditingTypeGUIDs["{0CCE9222-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_ApplicationGenerated;
            subauditingTypeGUIDs["{0CCE9223-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Handle;
            subauditingTypeGUIDs["{0CCE9224-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Share;
            subauditingTypeGUIDs["{0CCE9225-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_FirewallPacketDrops;
            subauditingTypeGUIDs["{0CCE9226-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_FirewallConnection;
            subauditingTypeGUIDs["{0CCE9227-69AE-11D9-BED3-505054503030}"] = SubauditEventType.ObjectAccess_Other;
            subauditingTypeGUIDs["{0CCE9228-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PrivilegeUse_Sensitive;
            subauditingTypeGUIDs["{0CCE9229-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PrivilegeUse_NonSensitive;
            subauditingTypeGUIDs["{0CCE922A-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PrivilegeUse_Others;
            subauditingTypeGUIDs["{0CCE922B-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DetailedTracking_ProcessCreation;
            subauditingTypeGUIDs["{0CCE922C-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DetailedTracking_ProcessTermination;
            subauditingTypeGUIDs["{0CCE922D-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DetailedTracking_DpapiActivity;
            subauditingTypeGUIDs["{0CCE922E-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DetailedTracking_RpcCall;
            subauditingTypeGUIDs["{0CCE922F-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_AuditPolicy;
            subauditingTypeGUIDs["{0CCE9230-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_AuthenticationPolicy;
            subauditingTypeGUIDs["{0CCE9231-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_AuthorizationPolicy;
            subauditingTypeGUIDs["{0CCE9232-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_MpsscvRulePolicy;
            subauditingTypeGUIDs["{0CCE9233-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_WfpIPSecPolicy;
            subauditingTypeGUIDs["{0CCE9234-69AE-11D9-BED3-505054503030}"] = SubauditEventType.PolicyChange_Others;
            subauditingTypeGUIDs["{0CCE9235-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_UserAccount;
            subauditingTypeGUIDs["{0CCE9236-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_ComputerAccount;
            subauditingTypeGUIDs["{0CCE9237-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_SecurityGroup;
            subauditingTypeGUIDs["{0CCE9238-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_DistributionGroup;
            subauditingTypeGUIDs["{0CCE9239-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_ApplicationGroup;
            subauditingTypeGUIDs["{0CCE923A-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountManagement_Others;
            subauditingTypeGUIDs["{0CCE923B-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DSAccess_DSAccess;
            subauditingTypeGUIDs["{0CCE923C-69AE-11D9-BED3-505054503030}"] = SubauditEventType.DsAccess_AdAuditChanges;
            subauditingTypeGUIDs["{0CCE923D-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Ds_Replication;
            subauditingTypeGUIDs["{0CCE923E-69AE-11D9-BED3-505054503030}"] = SubauditEventType.Ds_DetailedReplication;
            subauditingTypeGUIDs["{0CCE923F-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountLogon_CredentialValidation;
            subauditingTypeGUIDs["{0CCE9240-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountLogon_Kerberos;
            subauditingTypeGUIDs["{0CCE9241-69AE-11D9-BED3-505054503030}"] = SubauditEventType.AccountLogon_Others;
            subauditingTypeGUIDs["{0cce9242-69ae-11d9-bed3-505054503030}"] = SubauditEventType.AccountLogon_KerbCredentialValidation;
            subauditingTypeGUIDs["{0cce9243-69ae-11d9-bed3-505054503030}"] = SubauditEventType.Logon_NPS;
        }
        #endregion
    }
}
