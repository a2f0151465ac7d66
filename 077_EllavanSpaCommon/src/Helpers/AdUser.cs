/*
 * Looks up a domain user by name and holds the resulting principal together with a domain context
 * until Dispose releases both. The constructor throws ArgumentException when no such user exists.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace Ellavan.Spa.Common.Helpers
{
    public sealed class AdUser : IDisposable
    {
        public UserPrincipal UserPrincipal { get; private set; }
        private readonly PrincipalContext context;

        public AdUser(string domainName, string userName)
        {
            try
            {
                this.context = new PrincipalContext(ContextType.Domain, domainName);
                this.UserPrincipal = Find(domainName, userName);
            }
            catch
            {
                // If opening the context or the lookup throws, any context already created is
                // disposed before the exception is rethrown unchanged.
                if (this.context != null)
                {
                    this.context.Dispose();
                }

                throw;
            }

            if (this.UserPrincipal == null)
            {
                throw new ArgumentException("User does not exist.");
            }
	    }

        /// <summary>
        /// Opens its own domain context for each call and returns null when the name matches no
        /// user.
        /// </summary>
        public static UserPrincipal Find(string domainName, string userName)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(context, userName);

                return userPrincipal;
            }
        }

        public void Dispose()
        {
            if (this.UserPrincipal != null)
            {
                this.UserPrincipal.Dispose();
            }

            if (this.context != null)
            {
                this.context.Dispose();
            }
        }
    }
}
