/*
 * Adds or removes a domain user in a group, both given by name. AddUserInGroup creates the group
 * as a global security group when it is missing. RemoveUserFromGroup needs the group to exist,
 * because the AdGroup constructor throws otherwise. Both throw when the user is not found and
 * return whether membership changed.
 */
using System.DirectoryServices.AccountManagement;

namespace Ellavan.Spa.Common.Helpers
{
    public static class AdHelper
    {
        public static bool AddUserInGroup(string domainName, string userName, string groupName)
        {
            using (var user = new AdUser(domainName, userName))
            {
                using (var group = AdGroup.Create(
                    domainName,
                    groupName,
                    "[TBD:] string from resources",
                    GroupScope.Global,
                    true))
                {
                    return group.AddUser(user.UserPrincipal);
                }
            }
        }

        public static bool RemoveUserFromGroup(string domainName, string userName, string groupName)
        {
            using (var user = new AdUser(domainName, userName))
            {
                using (var group = new AdGroup(domainName, groupName))
                {
                    return group.RemoveUser(user.UserPrincipal);
                }
            }
        }
    }
}
