/*
 * Maps three well-known Windows principals to their security identifiers and account names. The
 * identifiers are built once in static fields, GetSID picks one by enum value, and GetName
 * resolves that identifier to an account name.
 */
using System;
using System.Security.Principal;

namespace PrivaLio
{
    public static class WinUserHelper
    {
        public enum User
        {
            NetworkService,
            LocalSystem,
            LocalAdministrators
        }
        /// <summary>
        /// These well-known SID types need no domain SID, so null is passed.
        /// </summary>
        static readonly SecurityIdentifier _SidNetworkService = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
        static readonly SecurityIdentifier _SidLocalSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        static readonly SecurityIdentifier _SidLocalAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        public static SecurityIdentifier GetSID(User user)
        {
            switch (user)
            {
                case User.NetworkService:
                    return _SidNetworkService;
                case User.LocalSystem:
                    return _SidLocalSystem;
                case User.LocalAdministrators:
                    return _SidLocalAdmins;
                // Any value outside the three members, such as (User)5, yields null.
                default:
                    return null;
            }
        }
        public static string GetName(User user)
        {
            SecurityIdentifier sid = GetSID(user);
            // GetName turns that null into an empty string instead of throwing.
            if (sid == null) { return String.Empty; }
            // Translate looks the account up on the running system and throws
            // IdentityNotMappedException if it cannot map it.
            return sid.Translate(typeof(NTAccount)).ToString();
        }
    }
}
