namespace Ellavan.UAVR.Common.Impersonation
{
    using System;
    using System.Runtime.InteropServices;
    using global::UAVR.Common.Impersonation;

    public sealed partial class Impersonator
    {
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT50 = 3;
        private const int SecurityImpersonation = 2;

        /// <summary>
        /// Logs the user on once (until Refresh) and keeps an impersonation copy of its token.
        /// </summary>
        private bool Logon()
        {
            if (this.isLoggedOn)
            {
                return true;
            }

            // New-credentials logons are served only by the WINNT50 provider.
            int provider = this.logonType == LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS ? LOGON32_PROVIDER_WINNT50 : LOGON32_PROVIDER_DEFAULT;
            IntPtr passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(this.password);
            try
            {
                if (LogonUserWithType(this.userName, this.domain, Marshal.PtrToStringUni(passwordPtr), (int)this.logonType, provider, ref this.tokenHandle) == 0)
                {
                    return false;
                }
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }

            if (DuplicateToken(this.tokenHandle, SecurityImpersonation, ref this.duplicateTokenHandle) == 0)
            {
                return false;
            }

            this.isLoggedOn = true;
            return true;
        }
    }
}
