/*
 * Answers whether the current process user, or a named domain user, belongs to the local
 * Administrators group. IsThisUserAdmin combines three checks, and any one of them is enough. They
 * are the built-in Administrator role, a scan of the token groups for the well-known SID
 * S-1-5-32-544, and the shell32 IsUserAnAdmin call as a fallback. IsSpecifiedUserAnAdmin builds an
 * identity for the named user and impersonates it to run the role and SID checks. It then undoes
 * the impersonation.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PrivaLio
{
    public class AdminAccountClass
    {
        // Returns True if user is in ADMINISTRATORS group.
        [DllImport("shell32.dll", EntryPoint = "IsUserAnAdmin")]
        public static extern bool IsUserAnAdmin();

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string pszUserName, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CheckTokenMembership(IntPtr TokenHandle, IntPtr SidToCheck, out bool IsMember);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);

        /// <summary>
        /// If the password is exactly ".", the caller's logon type is replaced by 5 before
        /// LogonUser runs; the token handle comes back through phToken.
        /// </summary>
        private static bool CallLogonUserWrapper(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken)
        {
            if (lpszPassword == ".")
                dwLogonType = Convert.ToInt32(5);
            return AdminAccountClass.LogonUser(lpszUserName, lpszDomain, lpszPassword, dwLogonType, dwLogonProvider, out phToken);
        }

        public static bool IsThisUserAdmin()
        {
            bool AmAdmin = false;
            string adminSid = "S-1-5-32-544";
            try
            {
                // The identity from GetCurrent is disposed when the using block ends.
                using (WindowsIdentity user = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(user);
                    // Check for default Admin role/group
                    AmAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    // Check for Admin group permit by SID
                    foreach (IdentityReference group in user.Groups)
                    {
                        if (group.Value == adminSid)
                        {
                            AmAdmin = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
            }
            // Exceptions from the managed checks are only logged, so the result then depends on
            // IsUserAnAdmin alone.
            if (!AmAdmin)
                AmAdmin = AdminAccountClass.IsUserAnAdmin();
            return AmAdmin;
        }

        /// <summary>
        /// IsSpecifiedUserAnAdmin
        /// </summary>
        /// <param name="sDomainName">Domain to which user belongs to</param>
        /// <param name="sUserName">User name to check</param>
        /// <param name="strErr">Error message if any</param>
        /// <returns>true if user is admin</returns>
        public static bool IsSpecifiedUserAnAdmin(string sDomainName, string sUserName, ref string strErr)
        {
            WindowsIdentity user = null;
            bool AmAdmin = false;
            // strErr starts as the failure message and is cleared only when the SID scan matches.
            // A user who passes only the IsInRole check therefore gets true with strErr still set.
            strErr = string.Format("The user '{0}' doesn't have admin privilegies or this user is not authenticated correctly.Please grant the admin privilegies to the user.", sUserName);
            // The name is passed as user@domain; if building this identity throws, the exception
            // reaches the caller, because this step is outside the try.
            using (WindowsIdentity identity = new WindowsIdentity(sUserName + "@" + sDomainName))
            {
                // While impersonation is active, GetCurrent returns the impersonated user, so the
                // role and group checks apply to that user.
                WindowsImpersonationContext context = identity.Impersonate();
                try
                {
                    user = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(user);

                    // Check for default Admin role/group
                    AmAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                    // Check for Admin group permit by SID
                    string adminSid = "S-1-5-32-544";
                    foreach (IdentityReference group in user.Groups)
                    {
                        if (group.Value == adminSid)
                        {
                            strErr = string.Empty;
                            AmAdmin = true;
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                    Trace.TraceInformation(ex.ToString());
                }
                finally
                {
                    // Disposes the identity taken from GetCurrent; the outer identity is disposed
                    // by the using block.
                    if (user != null)
                    {
                        user.Dispose();
                        user = null;
                    }
                }
                // Undo runs after the try, whose catch takes exceptions from the checks, so the
                // thread goes back to its own identity before the method returns.
                context.Undo();
            }
            return AmAdmin;
        }
    }
}
