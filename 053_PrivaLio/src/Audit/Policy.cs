/*
 * Wraps a Local Security Authority policy handle so audit settings can be read from the named
 * system. The constructor opens the handle with the requested access. AuditingEnabled and
 * AuditEventTypeInformation then query the audit-events information through it, copy the values
 * out of the buffer LSA returns, and free that buffer. Dispose closes the handle, so it should
 * come after every query. Each NTSTATUS result is turned into a Win32 code and thrown as a
 * Win32Exception when it is non-zero.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

namespace PrivaLio.Audit
{
    /// <summary>
    /// Provides a managed wrapper to work with policies
    /// </summary>
    public partial class Policy : IDisposable
    {
        #region external API

        /// <summary>
        /// Laid out field by field for LsaOpenPolicy. The lengths count bytes, not characters, and
        /// the text lives in unmanaged memory until Dispose frees it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class LsaUnicodeString : IDisposable
        {
            private ushort length;
            private ushort maximumLength;
            private IntPtr buffer;

            public LsaUnicodeString(string s)
            {
                // Two bytes per UTF-16 char, so "SRV1" gives 8. A null string throws here, so
                // systemName must not be null.
                length = maximumLength = (ushort)(s.Length * UnicodeEncoding.CharSize);
                buffer = Marshal.StringToHGlobalUni(s);
            }
            public void Dispose()
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Only Length gets a value, set to the struct's own marshalled size. Every other field
        /// stays zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class LsaObjectAttributes
        {
            private int Length = Marshal.SizeOf(typeof(LsaObjectAttributes));
            private IntPtr RootDirectory = IntPtr.Zero;
            private IntPtr ObjectName = IntPtr.Zero;
            private int Attributes;
            private IntPtr SecurityDescriptor = IntPtr.Zero;
            private IntPtr SecurityQualityOfService = IntPtr.Zero;
        }

        /// <summary>
        /// Mirrors the buffer returned for PolicyAuditEventsInformation. EventAuditingOptions
        /// points to MaximumAuditEventCount 32-bit option values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class PolicyAuditInformation
        {
            public bool AuditingEnabled2;
            public IntPtr EventAuditingOptions;
            public uint MaximumAuditEventCount;
        }


        [Flags]
        public enum AccessMask
        {
            ViewAuditInformation = 0x00000002
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true)]
        private static extern int LsaOpenPolicy(
            [In] LsaUnicodeString SystemName,
            [In] LsaObjectAttributes ObjectAttributes,
            AccessMask AccessMask,
            ref IntPtr PolicyHandle
            );

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = true)]
        private static extern int LsaQueryInformationPolicy(
            IntPtr PolicyHandle,
            PolicyInformationClass InformationClass,
            out IntPtr Buffer
            );

        /// <summary>
        /// Protected so the derived AuditPolicy can free the subcategory GUID list with it.
        /// </summary>
        [DllImport("Advapi32.dll")]
        protected static extern int LsaFreeMemory(IntPtr buf);

        /// <summary>
        /// Success maps to 0, which ThrowExceptionForWin32Error lets pass.
        /// </summary>
        [DllImport("Advapi32.dll")]
        protected static extern int LsaNtStatusToWinError(int Status);

        [DllImport("Advapi32.dll")]
        private static extern int LsaClose(IntPtr PolicyHandle);

        #endregion

        public enum AuditEventType
        {
            System,
            Logon,
            ObjectAccess,
            PrivilegeUse,
            DetailedTracking,
            PolicyChange,
            AccountManagement,
            DirectoryServiceAccess,
            AccountLogon
        }

        /// <summary>
        /// Flag bits can combine, so Success | Failure is 3. AuditPolicy.CheckSubauditState tests
        /// them with a bitwise AND.
        /// </summary>
        [Flags]
        public enum AuditEventOption
        {
            Unchanged = 0,
            Success = 1,
            Failure = 2,
            None = 4,
        }

        /// <summary>
        /// Set by the constructor, used by both queries and closed in Dispose.
        /// </summary>
        private IntPtr m_PolicyHandle = IntPtr.Zero;
        private string systemName;

        public Policy(string systemName, AccessMask desiredAccess)
        {
            LsaObjectAttributes objectAttributes = new LsaObjectAttributes();
            this.systemName = systemName;
            var unicodeSystemName = new LsaUnicodeString(systemName);
            try
            {
                // A failed open throws here. The finally still frees the unmanaged name buffer,
                // and the handle stays IntPtr.Zero.
                ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaOpenPolicy(unicodeSystemName, objectAttributes, desiredAccess, ref m_PolicyHandle)));
            }
            finally
            {
                unicodeSystemName.Dispose();
            }
        }

        /// <summary> 
        /// Gets an exception object according to Win32 error code. 使用特定的 Win32 错误代码创建异常对象 
        /// </summary> 
        /// <param name="res">The Win32 error code.</param> 
        /// <returns>An exception object with a Win32 error message.</returns> 
        public static Exception GetExceptionForWin32Error(int res)
        {
            return new Win32Exception(res);
        }
        /// <summary>
        /// 判断是否是正常的Status
        /// </summary>
        private static bool NT_SUCCESS(int a)
        {
            // A status counts as success when its sign bit is clear, so 0 and positive values both
            // pass.
            return (a >= 0);
        }
        /// <summary>
        /// 判断是否是异常status
        /// </summary>
        /// <param name="a">status</param>
        private static bool NT_ERROR(int a) 
        { 
            return (a < 0); 
        }

        /// <summary> 
        /// Throws an exception if the specified error code is non-zero.如果指定的Win32 错误代码非零，使用该代码抛出异常。 
        /// </summary> 
        /// <param name="res">The Win32 error code.</param> 
        public static void ThrowExceptionForWin32Error(int res)
        {
            if (res != 0)
                throw new Win32Exception(res);
        }
        public bool AuditingEnabled
        {
            get
            {
                bool res;
                IntPtr buf = IntPtr.Zero;
                try
                {
                    // LSA allocates buf, and the finally frees it even if marshalling throws.
                    ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaQueryInformationPolicy(m_PolicyHandle, PolicyInformationClass.PolicyAuditEventsInformation, out buf)));
                    res = ((PolicyAuditInformation)Marshal.PtrToStructure(buf, typeof(PolicyAuditInformation))).AuditingEnabled2;
                }
                finally
                {
                    if (buf != IntPtr.Zero)
                        Marshal.ThrowExceptionForHR(LsaNtStatusToWinError(LsaFreeMemory(buf)));
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the auditing options of every audit event type.
        /// </summary>
        public Dictionary<AuditEventType, AuditEventOption> AuditEventTypeInformation
        {
            get
            {
                PolicyAuditInformation info;
                IntPtr buf = IntPtr.Zero;
                try
                {
                    ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaQueryInformationPolicy(m_PolicyHandle, PolicyInformationClass.PolicyAuditEventsInformation, out buf)));
                    info = (PolicyAuditInformation)Marshal.PtrToStructure(buf, typeof(PolicyAuditInformation));
                    Dictionary<AuditEventType, AuditEventOption> res = new Dictionary<AuditEventType, AuditEventOption>();
                    // Keys are assigned by position, each value 4 bytes apart: i = 2 reads offset
                    // 8 and becomes ObjectAccess. A count above 9 yields enum keys with no named
                    // member.
                    for (int i = 0; i < (long)info.MaximumAuditEventCount; i++)
                        res[(AuditEventType)i] = (AuditEventOption)Marshal.ReadInt32(info.EventAuditingOptions, i * 4);
                    return res;
                }
                finally
                {
                    // The dictionary already holds copied ints, so freeing the buffer here leaves
                    // the returned values intact.
                    if (buf != IntPtr.Zero)
                        Marshal.ThrowExceptionForHR(LsaNtStatusToWinError(LsaFreeMemory(buf)));
                }
            }
        }
        public void Dispose()
        {
            // Runs only when the constructor obtained a handle. A failed close throws as a
            // Win32Exception.
            if (m_PolicyHandle != IntPtr.Zero)
                ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaClose(m_PolicyHandle)));
        }
    }
}
