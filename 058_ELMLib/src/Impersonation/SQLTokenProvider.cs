using System.ComponentModel;
using Ellavan.UAVR.Common.Impersonation;
using UAVR.Common.Impersonation;

namespace ELMLib.Impersonation
{
    public class SQLTokenProvider : ITokenProvider
    {
        private readonly string _userName;
        private readonly string _password;

        public SQLTokenProvider(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }


        #region ITokenProvider Members

        public IImpersonationToken CreateToken()
        {
            string localUserName = _userName;
            string localUserDomain = null;

            // Without exactly two parts, the whole name is used as the user with a null domain.
            if (localUserName.Contains("\\"))
            {
                //disassemble the combined login 
                string[] loginInfo = localUserName.Split('\\');
                if (loginInfo.Length == 2)
                {
                    localUserName = loginInfo[1];
                    localUserDomain = loginInfo[0];
                }
            }
            try
            {
                System.Diagnostics.Trace.TraceInformation("User Name:'" + localUserDomain + "\\" + localUserName);
                return ImpersonateHelper.ImpersonatedLogonUser(localUserName, localUserDomain, _password, (int) LogonUserLogonType.LOGON32_LOGON_INTERACTIVE);
            }
            catch (Win32Exception ex)
            {
                // Only a Win32Exception triggers this retry, which is what ImpersonatedLogonUser
                // throws when a Windows call fails. A failed retry propagates.
                Tracer.TraceInfo(0, string.Format("Impersonation with LOGON32_LOGON_INTERACTIVE failed.Exception:'{0}'. Retrying with LOGON32_LOGON_NEW_CREDENTIALS", ex));
                return ImpersonateHelper.ImpersonatedLogonUser(localUserName, localUserDomain, _password, (int)LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS);
            }
        }
        #endregion
    }
}
