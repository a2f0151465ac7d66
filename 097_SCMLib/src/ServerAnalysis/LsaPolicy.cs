using System;
using System.Security;
using Microsoft.Win32.SafeHandles;
using SCMLib.ServerAnalysis.Native;
using System.ComponentModel;

namespace SCMLib.ServerAnalysis {
#pragma warning disable CA1063 // Implement IDisposable Correctly
    /// <summary>
    /// Wraps an LSA policy handle that opens lazily on first use and is closed on Dispose.
    /// </summary>
    public class LsaPolicy : IDisposable
#pragma warning restore CA1063 // Implement IDisposable Correctly
    {
        private PolicyObjectAccessRights access;
        private bool policyHandleIsOpened = false;
        private bool disposedValue;
        private IntPtr policyHandle;
        private readonly string _serverName;

        public LsaPolicy(string serverName, PolicyObjectAccessRights desiredAccess) {
            _serverName = serverName;
            this.access = desiredAccess;
        }

        /// <summary>
        /// Opens the policy for reading the local information (the domain names and SIDs).
        /// </summary>
        public LsaPolicy(string serverName)
            : this(serverName, PolicyObjectAccessRights.POLICY_VIEW_LOCAL_INFORMATION) {
        }

        public string ServerName => _serverName;

        /// <summary>
        /// Opens the policy first if needed; the returned handle stays owned by this object and is
        /// invalid after Dispose.
        /// </summary>
        public IntPtr DangerousGetHandle() {
            IsPolicyHandleOpened();
            return this.policyHandle;
        }

        /// <summary>
        /// Returns a buffer allocated by LSA; the caller owns it and must release it.
        /// </summary>
        public IntPtr GetLsaInfo(POLICY_INFORMATION_CLASS pic) {
            this.IsPolicyHandleOpened();
            var ptr = IntPtr.Zero;
            uint ret = NativeMethods.AdvApiWrapper.LsaQueryInformationPolicy(policyHandle, pic, out ptr);
            // LSA returns NTSTATUS codes, so they are converted to Win32 errors before being
            // thrown.
            var error = NativeMethods.AdvApiWrapper.LsaNtStatusToWinError(ret);
            if(error != 0)
                throw new Win32Exception(error);
            return ptr;
        }

        /// <summary>
        /// Opens the handle once with the access given in the constructor; later calls reuse it,
        /// and a failed open is tried again next time.
        /// </summary>
        private void IsPolicyHandleOpened() {
            if(policyHandleIsOpened == false) {
                policyHandle = LSAOpenPolicy(this.ServerName, this.access);
                policyHandleIsOpened = true;
            }
        }

        private IntPtr LSAOpenPolicy(string strComputer, PolicyObjectAccessRights policyAccess) {
            // The object attributes are zeroed because LsaOpenPolicy does not use them.
            var objectAttributes = default(LSA_OBJECT_ATTRIBUTES);
            var ptrPolicyHandle = IntPtr.Zero;
            uint ret = NativeMethods.AdvApiWrapper.LsaOpenPolicy(strComputer, ref objectAttributes, policyAccess, ref ptrPolicyHandle);
            var error = NativeMethods.AdvApiWrapper.LsaNtStatusToWinError(ret);
            if(error != 0)
                throw new Win32Exception(error);
            return ptrPolicyHandle;
        }

        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                // 1) Dispose (not finalize) 'managed' objects that are owned by the class here.
                if(disposing) {
                    var handle = policyHandle;
                }

                // 2) Release unmanaged resources and set big fields to null.
                
                try {
                    // Close failures are ignored so Dispose doesn't throw; this runs even if the
                    // handle was never opened.
                    NativeMethods.AdvApiWrapper.LsaClose(policyHandle);
                } catch {
                    // nothing to do
                }
            }

            // this should be done in every dispose and finalize method
            disposedValue = true;
        }
    }
}
