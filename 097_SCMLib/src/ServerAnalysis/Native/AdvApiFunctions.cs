/*
 * Implements IAdvApiFunctions by passing each call straight to a matching advapi32.dll P/Invoke
 * declaration in the nested Imports class. Only LsaOpenPolicy does work of its own. It turns the
 * managed server name into an LSA_UNICODE_STRING in unmanaged memory, passes a pointer to it, and
 * frees that memory after the call. The Lsa* methods return NTSTATUS values rather than throwing,
 * and LsaNtStatusToWinError converts them to Win32 codes. Policy handles and LSA buffers handed
 * back to callers stay the callers' to release with LsaClose and LsaFreeMemory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SCMLib.ServerAnalysis.Native
{
    public class AdvApiFunctions : IAdvApiFunctions
    {
        /// <summary>
        /// Returns a pointer into the SID's own memory, not a copied value, so it is only usable
        /// while pSid stays valid. The index should be below the count read through
        /// GetSidSubAuthorityCount.
        /// </summary>
        public IntPtr GetSidSubAuthority(IntPtr pSid, Int32 nSubAuthority)
        {
            return Imports.GetSidSubAuthority(pSid, nSubAuthority);
        }

        /// <summary>
        /// The result points at the one-byte sub-authority count inside the SID, so callers read it
        /// as a byte rather than as an int.
        /// </summary>
        public IntPtr GetSidSubAuthorityCount(IntPtr pSid)
        {
            return Imports.GetSidSubAuthorityCount(pSid);
        }

        /// <summary>
        /// The buffer and domain name sizes are in/out. If either buffer is too small, the call
        /// returns false and writes the needed size back through the ref parameters, so callers can
        /// retry with larger buffers.
        /// </summary>
        public bool LookupAccountName(
            String systemName,
            String accountName,
            [MarshalAs(UnmanagedType.LPArray)] Byte[] buffer,
            ref uint bufferSize,
            StringBuilder referencedDomainName,
            ref uint referencedDomainNameCount,
            out SID_NAME_USE sidType)
        {
            return Imports.LookupAccountName(systemName, accountName, buffer, ref bufferSize, referencedDomainName, ref referencedDomainNameCount, out sidType);
        }

        /// <summary>
        /// cchName and cchReferencedDomainName count characters, not bytes. On a too-small buffer
        /// they come back holding the required sizes.
        /// </summary>
        public bool LookupAccountSid(string lpSystemName, byte[] lpSid,
            StringBuilder lpName, ref uint cchName, StringBuilder lpReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse)
        {
            return Imports.LookupAccountSid(lpSystemName, lpSid, lpName, ref cchName, lpReferencedDomainName, ref cchReferencedDomainName, out peUse);
        }

        public uint LsaClose(IntPtr objectHandle)
        {
            return Imports.LsaClose(objectHandle);
        }

        /// <summary>
        /// On success, userRights points at countOfRights LSA_UNICODE_STRING entries allocated by
        /// LSA, which must later be passed to LsaFreeMemory.
        /// </summary>
        public uint LsaEnumerateAccountRights(IntPtr policyHandle, IntPtr accountSid, out IntPtr userRights, out int countOfRights)
        {
            return Imports.LsaEnumerateAccountRights(policyHandle, accountSid, out userRights, out countOfRights);
        }

        public uint LsaFreeMemory(IntPtr buffer)
        {
            return Imports.LsaFreeMemory(buffer);
        }

        public int LsaNtStatusToWinError(uint status)
        {
            return Imports.LsaNtStatusToWinError(status);
        }

        /// <summary>
        /// A null systemName leaves ptrSystemName at IntPtr.Zero, which the native call treats as
        /// the local machine.
        /// </summary>
        public uint LsaOpenPolicy(
            String systemName,
            ref LSA_OBJECT_ATTRIBUTES objectAttributes,
            PolicyObjectAccessRights desiredAccess,
            ref IntPtr policyHandle)
        {
            LSA_UNICODE_STRING lSystemName = new LSA_UNICODE_STRING();
            IntPtr ptrSystemName = IntPtr.Zero;
            try
            {
                if (systemName != null)
                {
                    lSystemName.Buffer = Marshal.StringToHGlobalUni(systemName);
                    // Length is in bytes and excludes the terminator, because UTF-16 uses two
                    // bytes per character. For example, a 5-character name gives Length 10 and
                    // MaximumLength 12, covering the null that StringToHGlobalUni appends.
                    lSystemName.Length = (ushort)(systemName.Length * 2);
                    lSystemName.MaximumLength = (UInt16)(lSystemName.Length + 2);
                    // The struct is copied into its own unmanaged block because the import takes
                    // an IntPtr rather than a ref struct, which is what lets a zero pointer stand
                    // for no name.
                    ptrSystemName = Marshal.AllocHGlobal(Marshal.SizeOf(lSystemName));
                    // fDeleteOld is false because the block was just allocated and holds nothing
                    // to release.
                    Marshal.StructureToPtr(lSystemName, ptrSystemName, false);
                }
                return Imports.LsaOpenPolicy(ptrSystemName, ref objectAttributes, desiredAccess, ref policyHandle);
            }
            finally
            {
                // Both blocks are freed in the finally, so they are released whether the native
                // call returns or throws.
                if (ptrSystemName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrSystemName);
                    Marshal.FreeHGlobal(lSystemName.Buffer);
                }
            }
        }

        public uint LsaQueryInformationPolicy(IntPtr policyHandle, POLICY_INFORMATION_CLASS informationClass, out IntPtr buffer)
        {
            return Imports.LsaQueryInformationPolicy(policyHandle, informationClass, out buffer);
        }

        /// <summary>
        /// Raw declarations. SetLastError = true lets the bool-returning lookups report failures
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        private static class Imports
        {
            [DllImport("advapi32.dll", EntryPoint = "LookupAccountName", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool LookupAccountName(string systemName, string accountName, [MarshalAs(UnmanagedType.LPArray)] byte[] sid, ref uint sidSize, StringBuilder referencedDomainName, ref uint referencedDomainNameCount, out SID_NAME_USE sidType);
            [DllImport("advapi32.dll", EntryPoint = "LookupAccountSid", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint nameLength, StringBuilder referencedDomainName, ref uint referencedDomainNameLength, out SID_NAME_USE sidType);
            [DllImport("advapi32.dll", EntryPoint = "GetSidSubAuthority", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr GetSidSubAuthority(IntPtr sid, Int32 subAuthority);
            [DllImport("advapi32.dll", EntryPoint = "GetSidSubAuthorityCount", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr GetSidSubAuthorityCount(IntPtr sid);
            /// <summary>
            /// The system name is declared as IntPtr, so the caller must build the
            /// LSA_UNICODE_STRING, as the wrapper method above does.
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint = "LsaOpenPolicy", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, PolicyObjectAccessRights desiredAccess, ref IntPtr policyHandle);
            [DllImport("advapi32.dll", EntryPoint = "LsaQueryInformationPolicy", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern uint LsaQueryInformationPolicy(IntPtr policyHandle, POLICY_INFORMATION_CLASS informationClass, out IntPtr buffer);
            [DllImport("advapi32.dll", EntryPoint = "LsaEnumerateAccountRights", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern uint LsaEnumerateAccountRights(IntPtr policyHandle, IntPtr accountSid, out IntPtr userRights, out int countOfRights);
            [DllImport("advapi32.dll", EntryPoint = "LsaClose", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern uint LsaClose(IntPtr objectHandle);
            [DllImport("advapi32.dll", EntryPoint = "LsaNtStatusToWinError", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int LsaNtStatusToWinError(uint status);
            [DllImport("advapi32.dll", EntryPoint = "LsaFreeMemory", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern uint LsaFreeMemory(IntPtr buffer);
        }
    }
}
