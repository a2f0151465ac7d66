/*
 * Turns a configured login into an impersonation token for network access, using a new-credentials
 * logon. An empty or null user name gives the inner system token, under which ImpersonationContext
 * does not impersonate.
 */
using System.Net;
using Ellavan.UAVR.Common.Impersonation;
using UAVR.Common.Impersonation;

namespace ELMLib.Impersonation
{
    public class NetworkTokenProvider : ITokenProvider
    {
        private readonly string _user;
        private readonly string _password;

        public NetworkTokenProvider(string userName, string password)
        {
            _user = userName;
            _password = password;
        }

        private static NetworkCredential SeparateDomain(string userName, string password)
        {
            string localUserName = userName;
            string localUserDomain = null;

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
            return new NetworkCredential(localUserName, password, localUserDomain);
        }

        #region ITokenProvider Members

        public IImpersonationToken CreateToken()
        {
            if (string.IsNullOrEmpty(_user))
            {
                System.Diagnostics.Trace.TraceInformation("Empty username, inner system user is used");
                return ImpersonateHelper.InnerSystemToken();
            }

            NetworkCredential cred = SeparateDomain(_user, _password);

            // Logs both the raw and the split name, but not the password.
            System.Diagnostics.Trace.TraceInformation("User:'" + _user + "' user name:'" + cred.Domain + "\\" + cred.UserName + "' Provider:LOGON32_PROVIDER_DEFAULT");
            return ImpersonateHelper.ImpersonatedLogonUser(cred.UserName, cred.Domain, _password, (int) LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS);
        }

        #endregion
    }
}
