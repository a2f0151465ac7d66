/*
 * Chooses how database work runs. Without integrated security it returns a NoImpersonator. With
 * it, the configured Windows account is impersonated at once, first with an interactive logon and
 * then, if that fails, with a new-credentials logon. The returned impersonator is already active,
 * so the caller must Undo or Dispose it to get its own identity back.
 */
using System;
using System.Security;
using Ellavan.UAVR.Common.Impersonation;
using UAVR.Common.Impersonation;

namespace ELMLib.Impersonation
{
    public class ImpersonatorFactory
    {
        public IImpersonator CreateDataBaseImpersonator(bool integratedSecurityEnabled, string userName, SecureString password)
        {
            IImpersonator result;
            if (!integratedSecurityEnabled)
            {
                Tracer.TraceInfo(0, "SQL login - integrated security is disabled.");
                result = new NoImpersonator();
            }
            else
            {
                var strUserData = SplitIdentityName(userName);

                try
                {
                    var impersoantor = new Impersonator(strUserData[0], strUserData[1], password, LogonUserLogonType.LOGON32_LOGON_INTERACTIVE);
                    impersoantor.Impersonate();
                    result = impersoantor;
                }
                catch (Exception exception)
                {
                    // Any exception from the interactive attempt triggers this retry. An exception
                    // from the retry goes to the caller.
                    System.Diagnostics.Trace.TraceWarning("Interactive impersonation failed. Trying new credentials. " + exception.Message);
                    var impersoantor = new Impersonator(strUserData[0], strUserData[1], password, LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS);
                    impersoantor.Impersonate();
                    result = impersoantor;
                }
            }

            return result;
        }

        static string[] SplitIdentityName(string identityName)
        {
            if (identityName.Contains("@") && (!identityName.StartsWith("@") && !identityName.EndsWith("@") && !identityName.Contains(@"\")))
            {
                return new string[2] { null, identityName };
            }
            else
            {
                string[] strUserData = identityName.Trim().Split('\\');

                if (strUserData.Length != 2 || (string.IsNullOrEmpty(strUserData[0]) || string.IsNullOrEmpty(strUserData[1])))
                {
                    System.Diagnostics.Trace.TraceError("Incorrect identity name: ");

                    throw new Exception("Incorrect identity name: ");
                }

                return strUserData;
            }
        }
    }
}
