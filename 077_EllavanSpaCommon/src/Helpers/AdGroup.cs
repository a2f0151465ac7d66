/*
 * Wraps an Active Directory group found by name in a domain and changes its membership. Create
 * makes the group only when GroupExists finds none, then opens it through the constructor, which
 * throws ArgumentException when the lookup returns nothing. AddUser and RemoveUser share
 * AddOrRemoveUser, which saves the group only when membership actually changes. The instance holds
 * the group principal and a domain context, and Dispose releases both.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace Ellavan.Spa.Common.Helpers
{
    public sealed class AdGroup : IDisposable
    {
        public GroupPrincipal GroupPrincipal { get; private set; }
        private readonly PrincipalContext context;

        public AdGroup(string domainName, string groupName)
        {
            // This context is kept for the object's lifetime and disposed in Dispose; the lookup
            // below opens a context of its own.
            this.context = new PrincipalContext(ContextType.Domain, domainName);
            this.GroupPrincipal = Find(domainName, groupName);

            if (this.GroupPrincipal == null)
            {
                throw new ArgumentException("Group does not exist.");
            }
        }

        private static GroupPrincipal Find(string domainName, string groupName)
        {
            // A fresh domain context is opened for each lookup and disposed when this block exits.
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                return GroupPrincipal.FindByIdentity(context, groupName);
            }
        }

        public static bool GroupExists(string domainName, string groupName)
        {
            // The found principal is disposed at once; only whether it was null is kept.
            using (GroupPrincipal userPrincipal = Find(domainName, groupName))
            {
                return (userPrincipal != null);
            }
        }

        public static AdGroup Create(string domainName, string groupName, string groupDescription, GroupScope groupScope, bool isSecurityGroup)
        {
            if (!GroupExists(domainName, groupName))
            {
                CreateCore(domainName, groupName, groupDescription, groupScope, isSecurityGroup);
            }

            return new AdGroup(domainName, groupName);
        }

        private static void CreateCore(string domainName, string groupName, string groupDescription, GroupScope groupScope, bool isSecurityGroup)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (var groupPrincipal = new GroupPrincipal(context, groupName))
                {
                    groupPrincipal.Description = groupDescription;
                    groupPrincipal.GroupScope = groupScope;
                    groupPrincipal.IsSecurityGroup = isSecurityGroup;

                    groupPrincipal.Save();
                }
            }
        }

        public bool AddUser(UserPrincipal user)
        {
            return this.AddOrRemoveUser(user, true);
        }

        public bool RemoveUser(UserPrincipal user)
        {
            return this.AddOrRemoveUser(user, false);
        }

        private bool AddOrRemoveUser(UserPrincipal user, bool isAdd)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            bool userExists = this.UserExists(user);

            // Acts only when the call would change membership. Adding a user who is already a
            // member, or removing one who is not, returns false without saving.
            if (isAdd ? !userExists : userExists)
            {
                if (isAdd)
                {
                    this.GroupPrincipal.Members.Add(user);
                }
                else
                {
                    this.GroupPrincipal.Members.Remove(user);
                }

                this.GroupPrincipal.Save();

                return true;
            }

            return false;
        }

        public bool UserExists(UserPrincipal user)
        {
            // A null user counts as not a member here, while AddUser and RemoveUser throw
            // ArgumentNullException for null before they reach this check.
            if (user == null)
            {
                return false;
            }

            bool groupMemberExists = this.GroupPrincipal.Members.Contains(user);

            return groupMemberExists;
        }

        public void Dispose()
        {
            if (this.GroupPrincipal != null)
            {
                this.GroupPrincipal.Dispose();
            }

            if (this.context != null)
            {
                this.context.Dispose();
            }
        }
    }
}
