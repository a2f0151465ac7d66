/*
 * Creates the legacy tracker over a local storage file and returns it typed as
 * ILegacyMembershipHistoryTracker, so callers see only the interface.
 */
using MembershipTracker.AD;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace MembershipTracker.Legacy
{
    public static class LegacyMembershipTrackerCoreFactory
    {
        public static ILegacyMembershipHistoryTracker GetLegacyMembershipTracker(string localStorageFilePath)
        {
            return new LegacyMembershipHistoryTracker(localStorageFilePath);
        }
    }
}
