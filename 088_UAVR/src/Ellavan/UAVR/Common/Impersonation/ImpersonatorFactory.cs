/*
 * Creates IImpersonator instances from credentials. When no credentials are given, or integrated
 * security is off, it returns a NoOpImpersonator. The database path checks the credentials before
 * returning: it first tries an interactive logon with an Impersonate/Undo round trip, then falls
 * back to a NEW_CREDENTIALS logon. The returned impersonator has therefore already logged on and
 * reverted. User names go through ParseUserName, which requires a domain-qualified form.
 */
namespace Ellavan.UAVR.Common.Impersonation
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Security;
    using global::UAVR.Common.Impersonation;

    public static class ImpersonatorFactory
    {
        public static IImpersonator CreateDpaImpersonator(NetworkCredential nc)
        {
            if (nc == null)
            {
                return CreateDataBaseImpersonator(false, null, null);
            }

            string[] a = ParseUserName(nc.UserName);
            // No trial logon is made here. Logon problems only show when the caller calls
            // Impersonate.
            return new Impersonator(a[0], a[1], SecureStringServices.StringToSecureString(nc.Password), LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS);
        }

        public static IImpersonator CreateLtsImpersonator(NetworkCredential nc)
        {
            if (nc != null)
            {
                return CreateDataBaseImpersonator(true, nc.UserName, SecureStringServices.StringToSecureString(nc.Password));
            }

            return CreateDataBaseImpersonator(false, null, null);
        }

        public static IImpersonator CreateDataBaseImpersonator(bool integratedSecurityEnabled, string userName, SecureString password)
        {
            if (!integratedSecurityEnabled)
            {
                Trace.TraceInformation("Creating Local Impersonator");
                return new NoOpImpersonator();
            }

            // A malformed name throws here, before any logon is attempted.
            string[] a = ParseUserName(userName);
            IImpersonator b = null;
            try
            {
                b = new Impersonator(a[0], a[1], password, LogonUserLogonType.LOGON32_LOGON_INTERACTIVE);
                // This is a trial run only: Undo returns the thread to its own identity right
                // away.
                b.Impersonate();
                b.Undo();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(StringTable.GetString(950896381) + exception.Message);
                if (b != null)
                {
                    // Disposing closes any tokens the failed attempt acquired before the retry.
                    b.Dispose();
                }

                try
                {
                    b = new Impersonator(a[0], a[1], password, LogonUserLogonType.LOGON32_LOGON_NEW_CREDENTIALS);
                    b.Impersonate();
                    b.Undo();
                }
                catch (Exception)
                {
                    if (b != null)
                    {
                        b.Dispose();
                    }

                    // Only the second failure reaches the caller. The first one survives only as
                    // the warning trace.
                    throw;
                }
            }

            return b;
        }

        private static string[] ParseUserName(string name)
        {
            if (name.Contains("\\") && !name.StartsWith("\\") && !name.EndsWith("\\") && !name.Contains("@"))
            {
                return new string[] { null, name };
            }

            string[] a = name.Trim().Split(new char[] { '\\' });
            // Exactly two non-empty parts are required. For example, "alice" gives one part and
            // "\alice" an empty first part, and both throw.
            if (a.Length != 2 || string.IsNullOrEmpty(a[0]) || string.IsNullOrEmpty(a[1]))
            {
                Trace.TraceError("Invalid Domain Controllers and/or UserName specified.");
                throw new Exception("Invalid Domain Controllers and/or UserName specified.");
            }

            return a;
        }
    }
}
