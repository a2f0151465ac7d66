/*
 * Extends the WCF ServiceHost so that each host carries a HostParameters bundle built by the
 * configuration provider type TConfigurationProvider. Service code reaches that bundle through the
 * static GetParameters, which finds the host in the current OperationContext. When the provider's
 * configuration names a service config file, ApplyConfiguration loads the service elements from
 * that file instead of the application config. It then makes sure authorization and debug
 * behaviors are present.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using System.Security.Principal;
using Ellavan.Spa.Services.SpaService.Properties;

namespace Ellavan.Spa.Services.SpaService
{
    internal class CustomServiceHostBase : ServiceHost
    {
        #region Class Methods
        protected CustomServiceHostBase(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
        }

        #endregion Class Methods

        #region Properties
        protected HostParameters Parameters { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Yields null when the context is null, when its host is not a CustomServiceHostBase, or
        /// when that host has no Parameters. With throwIfNotFound set, each of these cases throws
        /// ArgumentException instead.
        /// </summary>
        public static HostParameters GetParameters(OperationContext context, bool throwIfNotFound)
        {
            var host = GetHostFromContext(context);
            var hostParameters = host == null ? null : host.Parameters;
            if (throwIfNotFound && hostParameters == null)
            {
                throw new ArgumentException(Resources.CannotFindHostParametersInContext, "host");
            }
            return hostParameters;
        }

        /// <summary>
        /// Uses a type test, so a plain ServiceHost in the context gives null rather than an
        /// exception.
        /// </summary>
        private static CustomServiceHostBase GetHostFromContext(OperationContext context)
        {
            CustomServiceHostBase result = null;
            if (context != null)
            {
                var host = context.Host as CustomServiceHostBase;
                if (host != null)
                {
                    result = host;
                }
            }
            return result;
        }

        #endregion Methods
    }

    internal class CustomServiceHost<TConfigurationProvider> : CustomServiceHostBase
        where TConfigurationProvider :  IServiceParametersProvider, new()
    {
        #region Class Methods
        public CustomServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            // Runs only after the base constructor returns, so Parameters is still unset while the
            // base constructor is running.
            Parameters = CreateParameters();
        }

        #endregion Class Methods

        #region Base Overrides

        /// <summary>
        /// WCF's ServiceHost constructor calls this during description setup, before the derived
        /// constructor body assigns Parameters, so it builds its own separate parameters to read
        /// the config path.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            var configuration = CreateParameters().Configuration;

            // The path is read under the configuration's own lock.
            var serviceConfigFile = configuration.ExecuteWithLock(() => configuration.ServiceConfigFile);
            if (!string.IsNullOrEmpty(serviceConfigFile))
            {
                if (Description == null)
                {
                    throw new InvalidOperationException("Description == null");
                }
                // Must run after the null check because it reads Description.ConfigurationName.
                EnsureDebug(serviceConfigFile);
                // The returned behaviors are not used here; these calls only add a behavior when
                // the description lacks one.
                EnsureServiceAuthorizationBehavior(Description);
                EnsureServiceDebugBehavior(Description);
            }
            else
            {
                base.ApplyConfiguration();
            }
        }

        /// <summary>
        /// Loads from the named file only the service elements matching this service's
        /// configuration name and applies each through the base LoadConfigurationSection.
        /// </summary>
        private void EnsureDebug(string serviceConfigFile)
        {
            new ConfigurationHelper(serviceConfigFile)
                .GetServiceElements(Description.ConfigurationName)
                .ForEach(LoadConfigurationSection);
        }

        /// <summary>
        /// Reuses an existing debug behavior, so repeated calls never add a second one.
        /// </summary>
        private static ServiceDebugBehavior EnsureServiceDebugBehavior(ServiceDescription description)
        {
            var debugBehavior = description.Behaviors.Find<ServiceDebugBehavior>();
            if (debugBehavior != null)
            {
                return debugBehavior;
            }

            debugBehavior = new ServiceDebugBehavior();
            description.Behaviors.Add(debugBehavior);

            return debugBehavior;
        }

        private static ServiceAuthorizationBehavior EnsureServiceAuthorizationBehavior(ServiceDescription description)
        {
            var authzBehavior = description.Behaviors.Find<ServiceAuthorizationBehavior>();
            if (authzBehavior == null)
            {
                authzBehavior = new ServiceAuthorizationBehavior();
                description.Behaviors.Add(authzBehavior);
            }

            return authzBehavior;
        }

        #endregion Base Overrides

        #region Implementation

        /// <summary>
        /// Creates a new provider each call and keys the parameters on the host's runtime type,
        /// which is the closed generic host type.
        /// </summary>
        private HostParameters CreateParameters()
        {
            return new TConfigurationProvider().GetParameters(GetType());
        }

        #endregion Implementation
    }
}
