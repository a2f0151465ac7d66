/*
 * Holds a user's name, SID and domain, each set once in the constructor. There is no equality
 * override, so two User instances with identical values still compare by reference.
 */
using System.Security.Principal;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Data
{
    public class User : IUser2
    {
        public User(string userName, string userSid, string domainName)
        {
            this.DomainName = domainName;
            this.UserName = userName;
            this.UserSid = userSid;
        }

        public string UserSid
        {
            get;
            private set;
        }

        public string UserName
        {
            get;
            private set;
        }

        public string DomainName
        {
            get;
            private set;
        }
    }
}
