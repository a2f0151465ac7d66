using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Core.Services
{
    /// <summary>
    /// Configuration service client
    /// </summary>
    public class ConfigurationServiceClient : ClientBaseEx<IConfigurationService>, IConfigurationService
    {
        public ConfigurationServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }


        /// <summary>
        /// Pushes audit configuration to the remote servers
        /// </summary>
        /// <param name="configuration"><see cref="AuditConfiguration"/> - specifies audit configuration to be saved</param>
        /// <param name="force"><see cref="AuditConfiguration"/> - specifies if audit configuration should be saved even if there are deployment issues (e.g. audit is not installed, ...)</param>
        /// <param name="removedConfiguration"><see cref="AuditConfiguration"/> - specifies audit configuration to be removed</param>
        /// <returns></returns>
        public AuditConfigurationUpdateResult SetAuditConfiguration(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
            // Each member forwards straight to the channel, so faults, communication errors and
            // timeouts reach the caller with no retry.
            return Channel.SetAuditConfiguration(configuration, force, removedConfiguration);
        }

        /// <summary>
        /// Pushes event service configuration to the remote servers
        /// </summary>
        /// <param name="configuration">event service configuration xml </param>
        public void SetEventServiceConfiguration(string configuration)
        {
            Channel.SetEventServiceConfiguration(configuration);
        }

        /// <summary>
        /// Gets audit configuration
        /// </summary>
        /// <returns><see cref="AuditConfiguration"/></returns>
        public AuditConfiguration GetAuditConfiguration()
        {
            return Channel.GetAuditConfiguration();
        }

        /// <summary>
        /// Sets Audit Configuration asynchronously. It means, that the method immediately returns object that represents
        /// state of the operation, what allows to check it status as well as abort. Result can be retrieved once state is Completed
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="force"></param>
        /// <param name="removedConfiguration"></param>
        /// <returns></returns>
        public AsyncState SetAuditConfigurationAsync(AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
            // Returns at once with the operation state; read the outcome through
            // GetAsyncSetAuditOperationResult only after that state reports completion.
            return Channel.SetAuditConfigurationAsync(configuration, force, removedConfiguration);
        }

        /// <summary>
        /// Returns state of the asyncronous  operation
        /// </summary>
        /// <returns></returns>
        public AsyncState GetAsyncSetAuditOpeationState()
        {
            // No operation handle is passed, so the service side decides which operation's state
            // is returned.
            return Channel.GetAsyncSetAuditOpeationState();
        }

        /// <summary>
        ///  Returns result of the asyncronous setting audit
        /// </summary>
        /// <returns></returns>
        public AuditConfigurationUpdateResult GetAsyncSetAuditOperationResult()
        {
            return Channel.GetAsyncSetAuditOperationResult();
        }
    }
}
