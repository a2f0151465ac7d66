/*
 * Builds SharePoint service providers that authenticate with an Account converted to a
 * NetworkCredential, taken either from a managed-object configuration or from an explicit config
 * file and account. The configuration-based methods read the file name and the account together
 * inside one Utils.ExecuteWithLock call, then build the provider outside it. The factory methods
 * wrap provider creation in a lambda, so no provider is built until the returned policy runs it.
 */
using System.Net;

using Ellavan.Spa.Core.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common;
namespace Ellavan.Spa.Core.Services
{
    public static class ServiceHelper
    {
        public static ISharePointServiceProvider GetSharePointServiceProvider(this IManagedObjectConfiguration configuration)
        {
            // Both values are captured in one anonymous object by a single delegate, so they are
            // read together rather than through two separate calls.
            var accountSettings = Utils.ExecuteWithLock(configuration, () => new { ConfigurationFile = configuration.ServiceConfigFile, Account = configuration.Account });
            return new SharePointServiceProvider(accountSettings.ConfigurationFile, ConvertToNetworkCredential(accountSettings.Account));
        }

        public static IGroupMembershipServiceProvider GetGroupMembershipServiceProvider(IManagedObjectConfiguration configuration)
        {
            var accountSettings = Utils.ExecuteWithLock(configuration,
                () => new { ConfigurationFile = configuration.ServiceConfigFile, Account = configuration.Account });
            return new SharePointServiceProvider(accountSettings.ConfigurationFile, ConvertToNetworkCredential(accountSettings.Account));
        }

        public static ISharePointServiceProvider GetSharePointServiceProvider(string serviceConfigFile,
            Account account)
        {
            return new SharePointServiceProvider(serviceConfigFile, ConvertToNetworkCredential(account));
        }

        public static ICreationPolicy<ICreationPolicy<CustomResourceWrapper<SharePoint.Audit.Services.Interfaces.ISharePointDataService>>>
            GetSharePointServiceProviderFactory(IManagedObjectConfiguration config)
        {
            // The lambda captures config, so its file and account are read each time the lambda
            // runs, not when the factory is made.
            return CreationPolicyFactory.Create(() => (GetSharePointServiceProvider(config)));
        }

        public static ICreationPolicy<ICreationPolicy<CustomResourceWrapper<SharePoint.Audit.Services.Interfaces.ISharePointDataService>>>
            GetSharePointServiceProviderFactory(string serviceConfigFile, Account account)
        {
            return CreationPolicyFactory.Create(() => (GetSharePointServiceProvider(serviceConfigFile, account)));
        }

        /// <summary>
        /// Copies only the user name and password, so the credential carries no domain; a null
        /// account throws NullReferenceException.
        /// </summary>
        private static NetworkCredential ConvertToNetworkCredential(Account x)
        {
            return new NetworkCredential
            {
                UserName = x.UserName,
                Password = x.Password
            };
        }
    }
}
