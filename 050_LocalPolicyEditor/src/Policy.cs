using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;

namespace LocalPolicyEditor
{
    /// <summary>
    /// Wraps one open LSA policy handle; the audit settings read through it are cached until a
    /// per-category set clears the cache, so reads after AuditingEnabled is set can return the
    /// cached values.
    /// </summary>
    public class Policy : IDisposable
    {
        /// <summary>
        /// Filled by LsaOpenPolicy; stays null if the constructor throws before a handle is
        /// returned, which Dispose allows for.
        /// </summary>
        protected LSASafeHandle theHandle = null;
        private PolicyAuditEventsInfo theAuditEvents = null;

        /// <summary>
        /// Constructor
        /// Makes the Lsa call to open the policy handle
        /// </summary>
        /// <param name="systemName">systemName is the machine name or null for local machine</param>
        /// <param name="desiredAccess">desiredAccess is the requested access</param>
        public Policy(string systemName, AccessMask desiredAccess)
        {
            LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();

            // The native string buffer must live until LsaOpenPolicy returns, so the call sits
            // inside the using block; a null or empty name gives a zero buffer, meaning the local
            // machine.
            using (LSA_UNICODE_STRING machineName =
                new LSA_UNICODE_STRING(systemName))
            {

                // LsaOpenPolicy returns an NTSTATUS, which is converted to a Win32 code so
                // Win32Exception can describe it.
                int result = LsaNtStatusToWinError(
                           LsaOpenPolicy(
                               machineName,
                               objectAttributes,
                               desiredAccess,
                               out theHandle
                               )
                           );

                // We're done if everything worked fine
                if (0 == result)
                    return;

                // Otherwise throw an error
                ThrowExceptionForWin32Error(result);
            }

        }

        #region Utility Methods
        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="isDisposing">Indicate whether the method has been invoked by the IDisposable.Dispose method</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Only the handle is released here, and only on an explicit Dispose; there is no
            // finalizer, so the safe handle's own finalization covers the other path.
            if (isDisposing && theHandle != null)
                theHandle.Dispose();
        }


        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// GetException
        /// </summary>
        /// <param name="res">Lsa Error Code</param>
        /// <returns>Win32Exception</returns>
        public static Exception GetExceptionForWin32Error(int res)
        {
            return new Win32Exception(res);
        }

        /// <summary>
        /// Throws an exception for the win32 error
        /// </summary>
        /// <param name="res">Lsa Error Code</param>
        public static void ThrowExceptionForWin32Error(int res)
        {
            // Zero means success; any other code becomes a Win32Exception carrying that code.
            if (res != 0) throw new Win32Exception(res);
        }

        /// <summary>
        /// Receives the policy information from Local Security Authority
        /// </summary>
        /// <returns>Initialized PolicyAuditEventsInfo object</returns>
        PolicyAuditEventsInfo LsaQueryPolicyInformation()
        {
            // Queries LSA only when nothing is cached; a successful query is reused by every later
            // getter and setter until SetAuditEventTypeInformation resets it.
            if (theAuditEvents == null) ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaQueryInformationPolicy(theHandle,
                PolicyInformationClass.AuditEvents,
                out theAuditEvents
                )));
            return theAuditEvents;
        }


        #region Properties
        /// <summary>
        /// Gets or sets the value of AuditEvents.
        /// </summary>
        public bool AuditingEnabled
        {
            get
            {
                return LsaQueryPolicyInformation().AuditingMode;
            }
            set
            {
                // Changes the cached object in place and writes back the whole structure, so every
                // category option in the cache is sent together with the new mode.
                LsaQueryPolicyInformation().AuditingMode = value;

                // If the write fails the cache still holds the new mode, so later reads report a
                // value LSA did not accept.
                ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaSetInformationPolicy(theHandle,
               PolicyInformationClass.AuditEvents,
               LsaQueryPolicyInformation()
               ))
               );
            }
        }

        /// <summary>
        /// Gets auditing option for an audit event
        /// </summary>
        /// <param name="evType">Value specifying event type to get information about</param>
        /// <returns>Auditing option for the event type specified</returns>
        public AuditEventOption GetAuditEventTypeInformation(AuditEventType evType)
        {
            return LsaQueryPolicyInformation().AuditEventTypeInformation[evType];
        }

        /// <summary>
        /// Lists event types for which auditing has been changed
        /// </summary>
        public IEnumerable<AuditEventType> AuditEventTypes
        {
            get
            {
                
                return LsaQueryPolicyInformation().AuditEventTypeInformation.Keys;
            }
        }
        #endregion

        /// <summary>
        /// Sets auditing option for an event type
        /// </summary>
        /// <param name="evType">Value specifying event type to set auditing option for</param>
        /// <param name="value">Auditing option to set for the event type specified</param>
        public void SetAuditEventTypeInformation(AuditEventType evType, AuditEventOption value)
        {
            // A fresh object has every category set to Unchanged, so only the chosen category is
            // sent and the others keep their stored options.
            PolicyAuditEventsInfo newInfo = new PolicyAuditEventsInfo();
            newInfo.AuditEventTypeInformation[evType] = value;
            // Sending AuditingMode true with this call also turns auditing on as a side effect.
            newInfo.AuditingMode = true;
            ThrowExceptionForWin32Error(LsaNtStatusToWinError(LsaSetInformationPolicy(theHandle,
               PolicyInformationClass.AuditEvents,
               newInfo
               )));
            // Drops the cache so the next read queries LSA again and sees the new option; this is
            // skipped if the set throws.
            theAuditEvents = null;
        }

        /// <summary>
        /// Applies the system policy that is written in the local group policy object.
        /// </summary>
        /// <param name="force">Ignore the application interval.</param>
        public static void LocalMachinePolicyRefresh(bool force)
        {
            bool bMachine = true;
            // On failure RefreshPolicyEx sets the last error, which SetLastError = true keeps for
            // GetLastWin32Error.
            if (!RefreshPolicyEx(bMachine, force ? RefreshPolicyOptions.Force : RefreshPolicyOptions.None))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        ///  Applies the system policy that is written in the local group policy object.
        /// </summary>
        /// <param name="force">Ignore the application interval.</param>
        public static void LocalMachineGPUpdate(bool force)
        {
            string rerr;

            // Standard input is redirected so an answer can be fed to gpupdate if it prompts, and
            // output is redirected so it can go into the exception text.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "gpupdate.exe",
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
                Arguments = @"/target:machine"
            };
            if (force) startInfo.Arguments += " /force";

            using (Process proc = Process.Start(startInfo))
            {
                // Answers Y to a possible prompt; without input gpupdate could wait forever and
                // WaitForExit would never return.
                proc.StandardInput.WriteLine("Y");
                // Output is read only after exit, so a large amount of output could fill the pipe
                // and keep the process from ending.
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                {
                    rerr = proc.StandardError.ReadToEnd();
                    string rout = proc.StandardOutput.ReadToEnd();
                    // Prefers stderr text and falls back to stdout when stderr is empty.
                    string r = string.IsNullOrEmpty(rerr) ? rout : rerr;
                    throw new Win32Exception(proc.ExitCode, r);
                }
            }
        }

        /// <summary>
        /// Refreshes the policy settings for the specified machine.
        /// </summary>
        /// <param name="systemName">Name of the value system.</param>
        /// <param name="force">Ignore the application interval.</param>
        public static void MachineGPUpdate(string systemName, bool force)
        {
            MachineGPUpdate(systemName, null, force);
        }

        /// <summary>
        /// Refreshes the policy settings for the specified machine.
        /// </summary>
        /// <param name="systemName">Name of the value system.</param>
        /// <param name="wmiCred">The WMI credentials.</param>
        /// <param name="force">Ignore the application interval.</param>
        /// <exception cref="Win32_ProcessStartupException"></exception>
        public static void MachineGPUpdate(string systemName, NetworkCredential wmiCred, bool force)
        {
            ProcessRuner proc = null;
            try
            {
                // Without credentials the remote process is started as the current user.
                proc = wmiCred != null ? new ProcessRuner(systemName, wmiCred.UserName, wmiCred.Password) : new ProcessRuner(systemName);
                // Example: force true gives the arguments "/target:machine /force".
                int ret = proc.RunWithoutOutput(@"gpupdate.exe", $@"/target:machine{(force ? " /force" : string.Empty)}");
                if (ret != 0)
                {
                    throw new Win32_ProcessStartupException(ret, null);
                }
            }
            finally
            {
                if (proc != null)
                {
                    proc.Dispose();
                }
            }
        }

        #endregion

        #region Private - P/Invoke
        /// <summary>
        /// Access rights requested when opening the policy
        /// </summary>   
        [Flags]
        public enum AccessMask : int
        {
            /// <summary>
            /// Read access needed for querying the audit settings.
            /// </summary>
            ViewAuditInformation = 0x00000002,

            /// <summary>
            /// Write access needed for LsaSetInformationPolicy on the audit settings.
            /// </summary>
            SetAuditRequirements = 0x00000100,
        }



        /// <summary>
        /// Policy information classes
        /// </summary>   
        protected enum PolicyInformationClass : int
        {
            AuditLog = 1,
            /// <summary>
            /// Numbering starts at 1, so this member is 2; the values must match the native
            /// enumeration order.
            /// </summary>
            AuditEvents,
            PrimaryDomain,
            PdAccount,
            AccountDomain,
            LsaServerRole,
            ReplicaSource,
            DefaultQuota,
            Modification,
            AuditFullSet,
            AuditFullQuery,
            DnsDomainInformation
        }

        /// <summary>
        /// Options for RefreshPolicyEx
        /// </summary>
        [Flags]
        public enum RefreshPolicyOptions : int
        {
            None = 0x00000000,
            Force = 0x00000001
        }

        [StructLayout(LayoutKind.Sequential)]
        protected class LSA_UNICODE_STRING : IDisposable
        {
            /// <summary>
            /// Length and MaximumLength are byte counts, not character counts: "PC01" gives 8.
            /// </summary>
            ushort Length;
            ushort MaximumLength;
            IntPtr Buffer;

            public LSA_UNICODE_STRING(string str)
            {
                // The count is cast to ushort, so a name longer than 32767 characters would wrap.
                ushort len = string.IsNullOrEmpty(str) ? (ushort)0 : (ushort)(str.Length * 2);
                this.Length = len;
                this.MaximumLength = (ushort)len;
                this.Buffer = string.IsNullOrEmpty(str) ? IntPtr.Zero : Marshal.StringToHGlobalUni(str);
            }

            public void Dispose()
            {
                if (Buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Buffer);
                    Buffer = IntPtr.Zero;
                }
            }
        }


        [StructLayout(LayoutKind.Sequential)]
        protected class LSA_OBJECT_ATTRIBUTES
        {
            /// <summary>
            /// The length field must hold the size of this structure; all other fields stay zero.
            /// </summary>
            int Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));
            IntPtr RootDirectory = IntPtr.Zero;
            IntPtr ObjectName = IntPtr.Zero;
            int Attributes = 0;
            IntPtr SecurityDescriptor = IntPtr.Zero;
            IntPtr SecurityQualityOfService = IntPtr.Zero;
        }


        /// <summary>
        /// LsaOpenPolicy
        /// </summary>
        /// <param name="SystemName">SystemName</param>
        /// <param name="ObjectAttributes">ObjectAttributes</param>
        /// <param name="DesiredAccess">DesiredAccess</param>
        /// <param name="PolicyHandle">PolicyHandle</param>
        /// <returns>int</returns>
        [DllImport("advapi32.dll", PreserveSig = true)]
        private static extern int LsaOpenPolicy(
            [In] LSA_UNICODE_STRING SystemName,
            [In] LSA_OBJECT_ATTRIBUTES ObjectAttributes,
            AccessMask DesiredAccess,
            out LSASafeHandle PolicyHandle);

        /// <summary>
        /// LsaQueryInformationPolicy
        /// </summary>
        /// <param name="PolicyHandle">PolicyHandle</param>
        /// <param name="InformationClass">InformationClass</param>
        /// <param name="Buffer">Buffer</param>
        /// <returns>int</returns>
        [DllImport("Advapi32.dll", PreserveSig = true)]
        private static extern int LsaQueryInformationPolicy(
          LSASafeHandle PolicyHandle,
          PolicyInformationClass InformationClass,
          [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(PolicyAuditEventsInfoMarshaller))]
            out PolicyAuditEventsInfo Buffer
          );

        /// <summary>
        /// LsaNtStatusToWinError
        /// </summary>
        /// <param name="Status">Status</param>
        /// <returns>int</returns>
        [DllImport("Advapi32.dll", PreserveSig = true)]
        public static extern int LsaNtStatusToWinError(int Status);

        /// <summary>
        /// LsaSetInformationPolicy
        /// </summary>
        /// <param name="PolicyHandle">PolicyHandle</param>
        /// <param name="InformationClass">InformationClass</param>
        /// <param name="Buffer">Buffer</param>
        /// <returns>int</returns>
        [DllImport("Advapi32.dll", PreserveSig = true)]
        private static extern int LsaSetInformationPolicy(
          LSASafeHandle PolicyHandle,
          PolicyInformationClass InformationClass,
          [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(PolicyAuditEventsInfoMarshaller))]
            [In]
            PolicyAuditEventsInfo Buffer
          );

        /// <summary>
        /// RefreshPolicyEx
        /// </summary>
        /// <param name="isMachine">isMachine</param>
        /// <param name="refreshPolicyOptions">refreshPolicyOptions</param>
        /// <returns>bool</returns>
        [DllImport("Userenv.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RefreshPolicyEx(
          bool isMachine,
          RefreshPolicyOptions refreshPolicyOptions);

        /// <summary>
        /// OpenProcess
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern SafeWaitHandle OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);
        #endregion

    }
}
