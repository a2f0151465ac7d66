/*
 * Translates well-known SIDs (built-in Administrators, LocalSystem, Everyone) into account names
 * on every property read, so the names come from the system rather than being hard-coded.
 * Translate throws when a SID cannot be mapped.
 */
using System.Security.Principal;

namespace UAVR.Common.Helpers
{
    public static class SecurityHelper
    {
        public static string AdministratorsGroupName
        {
            get { return new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid , null).Translate(typeof(NTAccount)).Value; }
        }

        public static string LocalSystemName
        {
            get { return (new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount))).Value; }
        }

        public static string EveryoneGroupName
        {
            get { return (new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount))).Value; }
        }
    }
}
