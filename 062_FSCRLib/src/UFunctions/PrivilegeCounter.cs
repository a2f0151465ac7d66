using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Utils;

namespace FSCRLib.UFunctions
{
    /// <summary>
    /// Singleton class for referencecounting various security privileges.
    /// USE THIS VERY VERY CONSERVATIVELY!
    /// NEVER UNDER ANY CIRCUMSTANCE USE THIS TO AQUIRE SE_SECURITY_NAME privilege and LEAVE IT ON!!!
    /// </summary>
    public class PrivilegeCounter
    {
        public const string SE_DEBUG_NAME = "SeDebugPrivilege";
        public const string SE_SECURITY_NAME = "SeSecurityPrivilege";
        public const string SE_BACKUP_NAME = "SeBackupPrivilege";
        public const string SE_TAKE_OWNERSHIP_NAME = "SeTakeOwnershipPrivilege";

        /// <summary>
        /// A single process-wide instance holds the cached states, because privilege changes on the
        /// process token affect the whole process.
        /// </summary>
        private static PrivilegeCounter privilegeCounter = null;
        /// <summary>
        /// Maps each privilege name to the last state this instance set on the process token. It
        /// tracks only changes made through SetPrivileges.
        /// </summary>
        private Dictionary<string, bool> privilegeStates = new Dictionary<string, bool>();

        private PrivilegeCounter() {}

        #region Multithread Singleton
        private static object syncRoot = new Object();

        public static PrivilegeCounter GetInstance()
        {
            lock (syncRoot)
            {
                if (privilegeCounter == null)
                {
                    privilegeCounter = new PrivilegeCounter();
                }
                return privilegeCounter;
            }
        }
        #endregion
        /// <summary>
        /// Adjusts the privilege.
        /// </summary>
        /// <param name="privilege">Privilege.</param>
        /// <param name="b">If set to <c>true</c> b.</param>
        /// <exception cref="Win32Exception"></exception>
        public void SetPrivileges(string privilege, bool b)
        {
            // The lock serializes token changes with their cache updates, so two threads cannot
            // leave the cache out of step with the token.
            lock (syncRoot)
            {
                SetPrivilege(privilege, b);
            }
        }

        /// <summary>
        /// Adds the specified privilege to the current thread privileges state.
        /// </summary>
        /// <param name="privilege">Privilege to set.</param>
        /// <param name="b">Bool state of the privilege.</param>
        public static void SetThreadPrivileges(string privilege, ref bool b)
        {
            // The thread variant is not cached or locked, since each thread has its own token.
            SetThreadPrivilege(privilege, ref b);
        }

        internal static void SetTokenPrivileges(IntPtr hToken, string privilege, ref bool b)
        {
            SetPrivilege(hToken, privilege, ref b);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private static void SetThreadPrivilege(string privilege, ref bool b)
        {
            IntPtr threadToken = IntPtr.Zero;
            try
            {
                // The thread has a token to open only while it is impersonating. Otherwise
                // OpenThreadToken fails and an exception is thrown.
                threadToken = GetThreadToken();
                SetPrivilege(threadToken, privilege, ref b);
            }
            finally
            {
                NativeMethods.CloseHandle(threadToken);
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void SetPrivilege(string privilege, bool b)
        {
            // A request for the state already recorded makes no native call.
            if (privilegeStates.ContainsKey(privilege) && privilegeStates[privilege] == b)
                return;

            IntPtr processToken = IntPtr.Zero;
            try
            {
                processToken = GetProcessToken();
                SetPrivilege(processToken, privilege, ref b);
                // The state is recorded only after the adjustment succeeds. An exception skips
                // this line and leaves the old entry.
                privilegeStates[privilege] = b;
            }
            finally
            {
                NativeMethods.CloseHandle(processToken);
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private static void SetPrivilege(IntPtr hToken, string privilege, ref bool b)
        {
            TokenPrivileges tkp = new TokenPrivileges();

            // Exactly one privilege is adjusted per call, matching the single LUID and attribute
            // fields.
            tkp.PrivilegeCount = 1;
            tkp.Luid = new Luid();

            if (b)
                tkp.Attributes = NativeMethods.SE_PRIVILEGE_ENABLED;
            else
                tkp.Attributes = 0;

            AdjustTokenPrivilege(privilege, hToken, tkp);

            // On return, b reports the attribute value in the structure, that is, whether the
            // request was to enable the privilege.
            b = (tkp.Attributes == NativeMethods.SE_PRIVILEGE_ENABLED);
        }

        private static IntPtr GetThreadToken()
        {
            IntPtr processToken;
            // OpenAsSelf set to true checks the access against the process's own identity, not the
            // identity being impersonated.
            if (!NativeMethods.OpenThreadToken(NativeMethods.GetCurrentThread(), NativeMethods.TOKEN_QUERY | NativeMethods.TOKEN_ADJUST_PRIVILEGES, true, out processToken))
                throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), v.mv("540-2702"));
            return processToken;
        }
        private static IntPtr GetProcessToken()
        {
            IntPtr processToken;
            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), NativeMethods.TOKEN_QUERY | NativeMethods.TOKEN_ADJUST_PRIVILEGES, out processToken))
                throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), v.mv("540-2702"));
            return processToken;
        }

        private static void AdjustTokenPrivilege(string privilege, IntPtr token, TokenPrivileges tokenPrivileges)
        {
            const string systemName = null; // this means local system

            // The privilege name has to be turned into a LUID before the token can be adjusted.
            if (!NativeMethods.LookupPrivilegeValue(systemName, privilege, ref tokenPrivileges.Luid))
                throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), v.mv("540-2701"));

            // False means only the listed privilege changes, not all of them. No previous-state
            // buffer is requested.
            if (!NativeMethods.AdjustTokenPrivileges(token, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero))
                throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), v.mv("540-2703"));
        }
    }
}
