/*
 * Writes and upgrades the set of configuration files for one managed object inside a given folder.
 * Create loads the node's configuration to get the central administration URL and the event
 * service port. From these it derives a local named-pipe base address and a net.tcp base address,
 * then writes the WCF service, provider and event receiver configs from resource templates and
 * rewrites their endpoint addresses and bindings. It then writes empty audit and realtime
 * configurations, a deployment data file and one omit file per mapped OmitFileType.
 * UpgradeConfiguration instead writes fresh provider and service configs to temporary files,
 * copies chosen endpoints, bindings and services from them into the existing files, and deletes
 * the temporaries. Every full file path comes from GetConfigurationParameters, which joins the
 * folder path to the bare names held in managedObjectConfigurationParameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Configuration;

using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Loader;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Properties;
using Ellavan.Spa.Common.Storage;
using Configuration = Ellavan.Spa.Core.Configurations.Interfaces.Configuration;

namespace Ellavan.Spa.Core.Configurations
{
    using Ellavan.Spa.Services.Interfaces;

    using ConfigurationHelper = Ellavan.Spa.Common.ConfigurationHelper;
    using IManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.IManagedObjectNode;

    /// <summary>
    /// Holds the node, folder path, central administration URL and host item key given to the
    /// constructor. No method reassigns them, so one builder can serve Create, UpgradeConfiguration
    /// and GetConfigurationParameters in any order.
    /// </summary>
    internal class ManagedObjectConfigurationBuilder
    {
        /// <summary>
        /// Joins two path parts with a single slash. CombinePath and CreateServicePath both use it;
        /// for example "" and "SpaPipe" give "/SpaPipe".
        /// </summary>
        private const string PathFormat = "{0}/{1}";

        /// <summary>
        /// Host for named-pipe addresses. The tcp base address uses Dns.GetHostName instead.
        /// </summary>
        private const string PipeHostName = "localhost";

        private readonly IManagedObjectNode managedObjectNode;

        private readonly string managedObjectConfigurationFolderPath;

        private readonly string centralAdministrationUrl;

        private readonly HostItemKey hostItemKey;

        /// <summary>
        /// Bare file names with no folder, built once per builder instance.
        /// GetConfigurationParameters prefixes each of them with
        /// managedObjectConfigurationFolderPath.
        /// </summary>
        private readonly ManagedObjectConfiguration.Parameters managedObjectConfigurationParameters = CreateConfigurationParameters();

        /// <summary>
        /// Maps a lowercase URI scheme to a binding configuration name. GetBinging reads it when
        /// service endpoints are rewritten.
        /// </summary>
        private static readonly IDictionary<string, string> SecurityModeURi = CreateSecurityModeURI();

        /// <summary>
        /// Shared by the upgrade error handlers, and passed to the UIOmitsLoader created in the
        /// static GetDefaultInstances.
        /// </summary>
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores the arguments without checking them. A null folder path only fails later, when
        /// Path.Combine in GetConfigurationParameters throws ArgumentNullException.
        /// </summary>
        public ManagedObjectConfigurationBuilder(IManagedObjectNode node, HostItemKey key, string path, string centralAdminUrl)
        {
            managedObjectNode                  = node;
            managedObjectConfigurationFolderPath      = path;
            centralAdministrationUrl = centralAdminUrl;
            hostItemKey              = key;
        }

        /// <summary>
        /// Unlike the upgrade methods, this catches nothing, so any failure while loading, parsing
        /// or writing reaches the caller. Files written so far stay on disk. The configuration is
        /// loaded first because both the central administration URL and the event service port come
        /// from it.
        /// </summary>
        public ManagedObjectConfiguration Create(string webSvcManagedObjectPipeName, ILockPolicy lockPolicy)
        {
            Configuration configuration = LoadConfiguration();
            // Throws if the loaded CentralAdministrationUrl is null or not an absolute URI. Its
            // scheme later chooses the security mode, and its host and port become the client
            // endpoint addresses.
            Uri administrationBaseAddress = new Uri(configuration.CentralAdministrationUrl);

            Uri pipeBaseAddress = CreatePipeBaseAddress(webSvcManagedObjectPipeName);

            Uri tcpBaseAddress = CreateTcpBaseAddress(webSvcManagedObjectPipeName, configuration.EventServicePort);

            // Full paths under the folder. All the file writes below and the returned
            // configuration use these paths.
            ManagedObjectConfiguration.Parameters parameters = GetConfigurationParameters();

            // The storage objects created here are the ones that write the audit and realtime
            // files and that end up in the returned configuration.
            ManagedObjectConfiguration.Instances instances = GetDefaultInstances(parameters.ItemKey);

            // The template files are written with File.WriteAllText, so any existing service,
            // provider or event receiver config at these paths is replaced rather than merged.
            CreateServiceConfiguration(parameters.ServiceConfigFileName, pipeBaseAddress, tcpBaseAddress, administrationBaseAddress);
            
            CreateProviderConfiguration(parameters.ProviderConfigFileName, pipeBaseAddress);

            CreateEventReceiverConfiguration(parameters.EventReceiverConfigFileName, tcpBaseAddress);

            CreateAuditConfiguration(parameters.AuditConfigFileName, instances.AuditConfigurationStorage);

            CreateRealtimeConfiguration(parameters.RealTimeConfigFileName, instances.RealtimeConfigurationStorage);
            
            CreateDeploymentFile(parameters.DeploymentDataFileName);

            // Visits every value of the enum. A value with no case in GetOmitFileInfo yields null,
            // and CreateExcludeConfigurationFile skips it, so no file is written for it.
            foreach (ManagedObjectConfiguration.OmitFileType ff in EnumExtensions.GetValues<ManagedObjectConfiguration.OmitFileType>())
            {
                CreateExcludeConfigurationFileByType(ff, parameters);
            }

            // Only bundles the paths, storage instances and lock policy. Nothing is read back from
            // the files just written.
            ManagedObjectConfiguration managedObjectConfiguration = new ManagedObjectConfiguration(parameters, instances, lockPolicy);
            return managedObjectConfiguration;
        }

        /// <summary>
        /// Runs exactly one upgrade step, chosen by version. Any value other than 1 or 2 does
        /// nothing. Steps are not chained: calling with 1 runs only UpgradeVersion1, and the
        /// version 2 step needs its own call.
        /// </summary>
        public void UpgradeConfiguration(string webSvcManagedObjectPipeName, int version, ILockPolicy lockPolicy)
        {
            switch (version)
            {
                case 1:
                {
                    UpgradeVersion1(webSvcManagedObjectPipeName, lockPolicy);
                    break;
                }
                case 2:
                {
                    UpgradeVersion2(webSvcManagedObjectPipeName);
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Has two independent phases, provider then service. Each phase catches and logs its own
        /// failure, so a failure in the provider phase does not stop the service phase. Both phases
        /// regenerate a config from the current templates and addresses into a temporary file, so
        /// the copied elements carry addresses for this machine's pipe name and event port.
        /// </summary>
        private void UpgradeVersion1(string webSvcManagedObjectPipeName, ILockPolicy lockPolicy)
        {
            Configuration configuration = LoadConfiguration();
            ManagedObjectConfiguration.Parameters parameters = GetConfigurationParameters();

            Uri administrationBaseAddress = new Uri(configuration.CentralAdministrationUrl);
            Uri pipeBaseAddress           = CreatePipeBaseAddress(webSvcManagedObjectPipeName);
            Uri tcpBaseAddress            = CreateTcpBaseAddress(webSvcManagedObjectPipeName, configuration.EventServicePort);

            #region Copy Provider service configuration

            // Temporary file in the same folder as the live configs. The finally block removes it
            // whether the copy succeeds or fails.
            string tempProviderConfigFile = Path.Combine(managedObjectConfigurationFolderPath, @"Provider_Temp.config");

            try
            {
                // Writes a complete provider config, exactly as Create would, but only to serve as
                // a source of elements.
                CreateProviderConfiguration(tempProviderConfigFile, pipeBaseAddress);

                // Opens the live file and the temporary file side by side. Only the live file's
                // helper is saved.
                ConfigurationHelper helperservice = new ConfigurationHelper(parameters.ProviderConfigFileName);
                ConfigurationHelper helpertemp = new ConfigurationHelper(tempProviderConfigFile);

                ServiceModelSectionGroup groupservice = helperservice.GetServiceModelSection();
                ServiceModelSectionGroup grouptemp = helpertemp.GetServiceModelSection();

                // Copies the first client endpoint whose contract matches, then stops. Later
                // matching endpoints in the temporary file are not copied.
                foreach (ChannelEndpointElement element in grouptemp.Client.Endpoints)
                {
                    if (element.Contract == "Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService")
                    {
                        groupservice.Client.Endpoints.Add(element);
                        break;
                    }
                }

                // Persists the added endpoint to the live provider file. The temporary file's
                // helper is never saved.
                helperservice.Configuration.Save();
            }
            catch (Exception ex)
            {
                // The exception is passed as the format argument of the resource message. Nothing
                // is rethrown, so the upgrade continues to the service phase.
                log.Error(string.Format(CultureInfo.InvariantCulture, Resources.UnableWriteConfigurationMessage, ex));
            }
            finally
            {
                // Errors while deleting the temporary file are swallowed, so cleanup cannot
                // replace the outcome logged above.
                try
                {
                    if (File.Exists(tempProviderConfigFile))
                    {
                        File.Delete(tempProviderConfigFile);
                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion

            #region Copy Service Configuration

            // Second phase. It has its own temporary file and its own try block, so it runs even
            // if the provider phase failed.
            string tempServiceConfigFile = Path.Combine(managedObjectConfigurationFolderPath, @"Service_Temp.config");

            try
            {
                // The service template takes its security mode placeholder from the administration
                // URL's scheme, as it does in Create.
                CreateServiceConfiguration(tempServiceConfigFile, pipeBaseAddress, tcpBaseAddress, administrationBaseAddress);

                ConfigurationHelper helperservice = new ConfigurationHelper(parameters.ServiceConfigFileName);
                ConfigurationHelper helpertemp    = new ConfigurationHelper(tempServiceConfigFile);
                
                ServiceModelSectionGroup groupservice = helperservice.GetServiceModelSection();
                ServiceModelSectionGroup grouptemp    = helpertemp.GetServiceModelSection();

                // Copies every custom binding from the fresh config, so the live file gains any
                // bindings the copied endpoints and services may refer to.
                foreach (CustomBindingElement itemtemp in grouptemp.Bindings.CustomBinding.Bindings)
                {
                    groupservice.Bindings.CustomBinding.Bindings.Add(itemtemp);
                }

                // No break here, so every client endpoint for either of the two contracts is
                // copied, not just the first.
                foreach (ChannelEndpointElement element in grouptemp.Client.Endpoints)
                {
                    if (element.Contract == "Ellavan.Spa.Services.Interfaces.IEventService" || element.Contract == "Ellavan.Spa.Services.Interfaces.IStateInTimeService")
                    {
                        groupservice.Client.Endpoints.Add(element);
                    }
                }

                // Copies each service element with this class name, including its endpoints, which
                // were already rewritten to the pipe or tcp addresses.
                foreach (ServiceElement serviceElement in grouptemp.Services.Services)
                {
                    if (serviceElement.Name == "Ellavan.Spa.Services.EventService")
                    {
                        groupservice.Services.Services.Add(serviceElement);
                    }
                }

                helperservice.Configuration.Save();
            }
            catch (Exception ex)
            {
                log.Error(string.Format(CultureInfo.InvariantCulture, Resources.UnableWriteConfigurationMessage, ex));
            }
            finally
            {
                try
                {
                    if (File.Exists(tempServiceConfigFile))
                    {
                        File.Delete(tempServiceConfigFile);
                    }
                }
                catch (Exception)
                {
                }
            }
            #endregion
        }

        /// <summary>
        /// Uses the same two-phase temporary-file pattern as UpgradeVersion1. Here, though, each
        /// copy happens only when ContainsKey on the live collection reports the element absent. No
        /// bindings are copied in this step. The lock policy is not taken.
        /// </summary>
        private void UpgradeVersion2(string webSvcManagedObjectPipeName)
        {
            #region Copy Service Configuration

            Configuration configuration   = LoadConfiguration();
            ManagedObjectConfiguration.Parameters parameters = GetConfigurationParameters();

            Uri administrationBaseAddress = new Uri(configuration.CentralAdministrationUrl);
            Uri pipeBaseAddress = CreatePipeBaseAddress(webSvcManagedObjectPipeName);
            Uri tcpBaseAddress = CreateTcpBaseAddress(webSvcManagedObjectPipeName, configuration.EventServicePort);

            string tempProviderConfigFile = Path.Combine(managedObjectConfigurationFolderPath, @"Provider_Temp.config");

            try
            {
                CreateProviderConfiguration(tempProviderConfigFile, pipeBaseAddress);

                ConfigurationHelper helperservice = new ConfigurationHelper(parameters.ProviderConfigFileName);
                ConfigurationHelper helpertemp = new ConfigurationHelper(tempProviderConfigFile);

                ServiceModelSectionGroup groupservice = helperservice.GetServiceModelSection();
                ServiceModelSectionGroup grouptemp = helpertemp.GetServiceModelSection();

                foreach (ChannelEndpointElement element in grouptemp.Client.Endpoints)
                {
                    // Copies the first state-in-time client endpoint that the live file does not
                    // already report as present, then stops.
                    if (element.Contract == "Ellavan.Spa.Services.Interfaces.IStateInTimeService" &&
                        groupservice.Client.Endpoints.ContainsKey(element) == false)
                    {
                        groupservice.Client.Endpoints.Add(element);
                        break;
                    }
                }

                // Saves even when nothing was added. In that case the live file's content is
                // rewritten unchanged.
                helperservice.Configuration.Save();
            }
            catch (Exception ex)
            {
                log.Error(string.Format(CultureInfo.InvariantCulture, Resources.UnableWriteConfigurationMessage, ex));
            }
            finally
            {
                try
                {
                    if (File.Exists(tempProviderConfigFile))
                    {
                        File.Delete(tempProviderConfigFile);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Service phase of this step. It runs after the provider phase whether or not that
            // phase succeeded.
            string tempServiceConfigFile = Path.Combine(managedObjectConfigurationFolderPath, @"Service_Temp.config");

            try
            {
                CreateServiceConfiguration(tempServiceConfigFile, pipeBaseAddress, tcpBaseAddress, administrationBaseAddress);

                ConfigurationHelper helperservice             = new ConfigurationHelper(parameters.ServiceConfigFileName);
                ConfigurationHelper helpertemp                = new ConfigurationHelper(tempServiceConfigFile);
                ServiceModelSectionGroup groupservice         = helperservice.GetServiceModelSection();
                ServiceModelSectionGroup grouptemp            = helpertemp.GetServiceModelSection();

                // Only the state-in-time service element is copied, and only when the live service
                // collection does not already report it.
                foreach (ServiceElement serviceElement in grouptemp.Services.Services)
                {
                    if (serviceElement.Name == "Ellavan.Spa.Services.StateInTimeService" &&
                        groupservice.Services.Services.ContainsKey(serviceElement) == false)
                    {
                        groupservice.Services.Services.Add(serviceElement);
                    }
                }

                helperservice.Configuration.Save();
            }
            catch (Exception ex)
            {
                log.Error(string.Format(CultureInfo.InvariantCulture, Resources.UnableWriteConfigurationMessage, ex));
            }
            finally
            {
                try
                {
                    if (File.Exists(tempServiceConfigFile))
                    {
                        File.Delete(tempServiceConfigFile);
                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion
        }

        /// <summary>
        /// Pairs each omit file type with its path, taken from the given parameters, and its
        /// resource template. The paths are only as full as the parameters passed in; with the
        /// output of GetConfigurationParameters they lie under the builder's folder. It is static
        /// and public, so it needs no builder instance. Any enum value without a case returns null.
        /// </summary>
        public static ManagedObjectConfiguration.OmitFileInfo GetOmitFileInfo(ManagedObjectConfiguration.OmitFileType fileType, ManagedObjectConfiguration.Parameters configurationParameters)
        {
            switch (fileType)
            {
                case ManagedObjectConfiguration.OmitFileType.ExcludedWebApplications:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedWebApplicationsFileName,
                        Resources.OmitWaStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedSiteCollections:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedSiteCollectionsFileName,
                        Resources.OmitScStoreListTemplate);
                case ManagedObjectConfiguration.OmitFileType.ExcludedViewSiteCollections:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedViewSiteCollectionsFileName,
                        Resources.OmitScViewStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedViewItemLocations:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedViewItemLocationsFileName,
                        Resources.OmitViewStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedSitItemLocations:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedSitItemLocationsFileName,
                        Resources.OmitSitStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedSitScItemLocations:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedSitScFileName,
                        Resources.OmitSitScStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedAccountsFileName:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedAccountsFileName,
                       Resources.OmitUserViewStoreListTemplate);

                case ManagedObjectConfiguration.OmitFileType.ExcludedEventLogFileName:
                    return new ManagedObjectConfiguration.OmitFileInfo(
                        configurationParameters.ExcludedEventLogFileName,
                        Resources.OmitEventLogListTemplate);
            }

            return null;
        }

        /// <summary>
        /// A null argument means the type had no mapping and nothing is written. Otherwise the
        /// template text replaces any existing file at that path.
        /// </summary>
        public static void CreateExcludeConfigurationFile(ManagedObjectConfiguration.OmitFileInfo omitFileInfo)
        {
            if (omitFileInfo == null)
            {
                return;
            }

            File.WriteAllText(omitFileInfo.FileName, omitFileInfo.Template);
        }

        /// <summary>
        /// Used by the loop in Create to write one omit file per enum value.
        /// </summary>
        private static void CreateExcludeConfigurationFileByType(ManagedObjectConfiguration.OmitFileType fileType, ManagedObjectConfiguration.Parameters configurationParameters)
        {
            ManagedObjectConfiguration.OmitFileInfo omitFileInfo = GetOmitFileInfo(fileType, configurationParameters);
            CreateExcludeConfigurationFile(omitFileInfo);
        }

        /// <summary>
        /// Builds a fresh Configuration from the builder's node on every call, so each caller sees
        /// the node's current values. The node wrapper is disposed as soon as loading finishes,
        /// before the configuration is returned. Create and both upgrade steps read only
        /// CentralAdministrationUrl and EventServicePort from the result.
        /// </summary>
        private Configuration LoadConfiguration()
        {
            Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper configurationLoader = new Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper();
            Configuration configuration     = new Configuration(string.Empty);

            using (ManagedObjectNode2 node = new ManagedObjectNode2(managedObjectNode.GetNode(), true))
            {
                configurationLoader.Load(node, configuration, centralAdministrationUrl, true);
            }

            return configuration;
        }

        /// <summary>
        /// The audit and realtime files both go through WriteObjectToFile, so both start with
        /// identical content: a new AuditConfiguration at the current version.
        /// </summary>
        private static void CreateAuditConfiguration(string filePath
            , IContextStorage<string, AuditConfiguration> storage)
        {
            WriteObjectToFile(filePath, storage);
        }

        /// <summary>
        /// The same storage type is passed here as for the audit file. GetDefaultInstances supplies
        /// one shared XML storage for both.
        /// </summary>
        private static void CreateRealtimeConfiguration(string filePath, IContextStorage<string, AuditConfiguration> storage)
        {
            WriteObjectToFile(filePath, storage);
        }

        /// <summary>
        /// Delegates to WriteDeploymentDataToFile. The file records the initial deployment state.
        /// </summary>
        private static void CreateDeploymentFile(string filePath)
        {
            WriteDeploymentDataToFile(filePath);
        }

        private static void WriteObjectToFile(string filePath, IContextStorage<string, AuditConfiguration> storage)
        {
            var auditConfiguration = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
            storage.Save(auditConfiguration, filePath);
        }

        /// <summary>
        /// Serializes a DeploymentData whose State is NotDeployed through XmlUtils, not through the
        /// DeploymentDataStorage instance.
        /// </summary>
        private static void WriteDeploymentDataToFile(string filePath)
        {
            var str = new DeploymentData { State = Ellavan.Spa.Services.Interfaces.DeploymentState.NotDeployed };
            XmlUtils.SaveObject(filePath, str);
        }

        /// <summary>
        /// The template comes first and the path second. Any existing file is overwritten, and the
        /// file is created if absent.
        /// </summary>
        private static void WriteConfigurationToFile(string template, string file)
        {
            File.WriteAllText(file, template);
        }

        /// <summary>
        /// Returns a new object on every call. Each bare name is joined to the folder, e.g. folder
        /// C:\Cfg and name Service.config give C:\Cfg\Service.config. The node, central
        /// administration URL and item key are copied from the constructor arguments. The central
        /// administration URL here is the constructor's value, not the one loaded by
        /// LoadConfiguration.
        /// </summary>
        public ManagedObjectConfiguration.Parameters GetConfigurationParameters()
        {
            ManagedObjectConfiguration.Parameters p = new ManagedObjectConfiguration.Parameters
            {
                ManagedObjectNode =  managedObjectNode,
                CentralAdministrationUrl = centralAdministrationUrl,
                ServiceConfigFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ServiceConfigFileName),
                ProviderConfigFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ProviderConfigFileName),
                EventReceiverConfigFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.EventReceiverConfigFileName),
                AuditConfigFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.AuditConfigFileName),
                RealTimeConfigFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.RealTimeConfigFileName),
                ExcludedWebApplicationsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedWebApplicationsFileName),
                ExcludedSiteCollectionsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedSiteCollectionsFileName),
                ExcludedViewSiteCollectionsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedViewSiteCollectionsFileName),
                ExcludedViewItemLocationsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedViewItemLocationsFileName),
                ExcludedSitItemLocationsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedSitItemLocationsFileName),
                ExcludedSitScFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedSitScFileName),
                ExcludedAccountsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedAccountsFileName),
                ExcludedEventLogFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.ExcludedEventLogFileName),
                DeploymentDataFileName  = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.DeploymentDataFileName),
                IncludedSiteCollectionsFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.IncludedSiteCollectionsFileName),
                IncludedViewSitesFileName = Path.Combine(managedObjectConfigurationFolderPath, managedObjectConfigurationParameters.IncludedViewSitesFileName),
                ItemKey = hostItemKey
            };
            return p;
        }

        private static void CreateEventReceiverConfiguration(string configurationFile, Uri tcpBaseAddress)
        {
            WriteConfigurationToFile(Resources.EventReceiverConfigTemplate, configurationFile);

            ConfigurationHelper helper = new ConfigurationHelper(configurationFile);
            ConfigureClients(helper, tcpBaseAddress, typeof(IEventService));

            helper.Configuration.Save();
        }

        /// <summary>
        /// Builds the hosting side and the outbound clients in one file. Services listen on the
        /// pipe base address, except the event service, which listens on the tcp base address.
        /// Clients point at the central administration host. Apart from the raw template write,
        /// nothing reaches disk until the final Save.
        /// </summary>
        private static void CreateServiceConfiguration(string configurationFile, Uri pipeBaseAddress, Uri tcpBaseAddress,
            Uri administrationBaseAddress)
        {
            // The placeholder is replaced in the raw text, so this must happen before
            // ConfigurationHelper parses the file. Uri.Scheme is lowercase, so the inserted value
            // is e.g. "http" or "https".
            string template = Resources.ServiceConfigTemplate.Replace(Constants.SecurityMode, administrationBaseAddress.Scheme);

            WriteConfigurationToFile(template, configurationFile);

            ConfigurationHelper helper = new ConfigurationHelper(configurationFile);

            // Configure service.
            Type[] services =
            {
                typeof(ISharePointDataService)
            };

            // Each call finds the service elements with the given class name and rewrites their
            // endpoints for the listed contracts. The new address is the base plus "/" plus the
            // contract's short name, and the binding is chosen by the address scheme.
            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceManagementServiceClassName,
                pipeBaseAddress,
                services);

            services = new[]
            {
                typeof(IConfigurationService)
            };

            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceConfigurationServiceClassName,
                pipeBaseAddress,
                services);

            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceTaskServiceClassName,
                pipeBaseAddress,
                new[] { typeof(ITaskService) });

            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceStatisticsCollectorServiceClassName,
                pipeBaseAddress,
                new[] { typeof(IStatisticsCollectorService) });

            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceHealthServiceClassName,
                pipeBaseAddress,
                new[] { typeof(IHealthService) });

            // Only this service uses the tcp base address. Its endpoint then ends with
            // "/IEventService", the same address the event receiver config is given.
            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceEventServiceClassName,
                tcpBaseAddress,
                new[] { typeof(IEventService)});

            ConfigureServices(
                helper,
                NonTranslatableResources.SpaServiceStateInTimeServiceClassName,
                pipeBaseAddress,
                new[] { typeof(IStateInTimeService) });

            // Configure clients.
            ConfigureClients(helper, typeof(ISharePointDataService),
                CreateAddress(administrationBaseAddress, typeof(ISharePointDataService).FullName));

            // The fully qualified types here select the interfaces in the audit services
            // namespace. The Contract attribute compared by GetClientChannelEndpoints must match
            // these types, not the same-named ones used for hosting.
            ConfigureClients(helper, typeof(Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService),
                CreateAddress(administrationBaseAddress, typeof(Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService).FullName));

            ConfigureClients(helper, typeof(Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService),
                CreateAddress(administrationBaseAddress, typeof(Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService).FullName));

            ConfigureClients(helper, typeof(IGroupMembersPagedAsyncLookupService),
             CreateAddress(administrationBaseAddress, typeof(IGroupMembersPagedAsyncLookupService).FullName));

            #region Update Security Mode in SpaServiceConfigurationService client endpoint 

            // Runs after the clients are addressed and only changes the named basic HTTP binding.
            // It does nothing if the template has no such binding.
            ConfigureServiceConfigurationServiceClientSecurityMode(helper, administrationBaseAddress);

            #endregion

            helper.Configuration.Save();
        }

        private static void CreateProviderConfiguration(string configurationFile, Uri pipeBaseAddress)
        {
            WriteConfigurationToFile(Resources.ProviderConfigTemplate, configurationFile);

            ConfigurationHelper helper = new ConfigurationHelper(configurationFile);

            // Configure clients.
            ConfigureClients(helper, pipeBaseAddress, typeof(ISharePointDataService));
            ConfigureClients(helper, pipeBaseAddress, typeof(IConfigurationService));
            ConfigureClients(helper, pipeBaseAddress, typeof(ITaskService));
            ConfigureClients(helper, pipeBaseAddress, typeof(IHealthService));
            ConfigureClients(helper, pipeBaseAddress, typeof(IStateInTimeService));
            ConfigureClients(helper, pipeBaseAddress, typeof(IStatisticsCollectorService));

            helper.Configuration.Save();
        }

        private static Uri CreateAddress(Uri pipeBaseAddress, string subpath)
        {
            UriBuilder uriBuilder = new UriBuilder
            {
                Scheme = pipeBaseAddress.Scheme,
                Host = pipeBaseAddress.Host
            };

            if (!pipeBaseAddress.IsDefaultPort)
            {
                uriBuilder.Port = pipeBaseAddress.Port;
            }

            uriBuilder.Path = Constants.ServicePath + subpath;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// If the helper finds no service element with this name, nothing changes. For each
        /// contract type, every matching service element is updated with an address built from that
        /// type.
        /// </summary>
        private static void ConfigureServices(ConfigurationHelper helper, string serviceName, Uri address, Type[] types)
        {
            IEnumerable<ServiceElement> serviceElements = helper.GetServiceElements(serviceName);

            foreach (Type type in types)
            {
                serviceElements.ForEach(e => ConfigureEndpoint(e.Endpoints, type, CreateAddress(address, type)));
            }
        }

        /// <summary>
        /// Only endpoints whose Contract equals the type's full name are touched. Each of them gets
        /// the same address and a binding name chosen by scheme; an unmapped scheme yields an empty
        /// binding name.
        /// </summary>
        private static void ConfigureEndpoint(ServiceEndpointElementCollection endpoints,
            Type contractType, Uri address)
        {
            Uri uri = address;
            string typename = contractType.FullName;

            foreach (ServiceEndpointElement endpoint in endpoints)
            {
                if (endpoint.Contract == typename)
                {
                    endpoint.Address = uri;
                    endpoint.Binding = GetBinging(uri);
                }
            }
        }

        /// <summary>
        /// Appends the contract's short name to the base address, then sets that address on the
        /// service's client endpoints.
        /// </summary>
        private static void ConfigureClients(ConfigurationHelper configurationHelper, Uri pipeBaseAddress, Type service)
        {
            Uri address = CreateAddress(pipeBaseAddress, service);
            ConfigureClients(configurationHelper, service, address);
        }

        /// <summary>
        /// Sets only the Address. The binding and binding configuration of each endpoint stay as
        /// the template wrote them. If the service type has no client endpoints, nothing changes.
        /// </summary>
        private static void ConfigureClients(ConfigurationHelper configurationHelper, Type service, Uri address)
        {
            IEnumerable<ChannelEndpointElement> endpointElements = configurationHelper.GetClientChannelEndpoints(service);
            foreach (ChannelEndpointElement endpointElement in endpointElements)
            {
                endpointElement.Address = address;
            }
        }

        /// <summary>
        /// The https scheme gives Transport. Any other scheme, including http, gives
        /// TransportCredentialOnly.
        /// </summary>
        private static void ConfigureServiceConfigurationServiceClientSecurityMode(ConfigurationHelper configuration,
            Uri administrationBaseAddress)
        {
            BasicHttpBindingElement bindelement = configuration.GetBasicHttpBinding("SpaClientBindingConfiguration");

            if (bindelement != null)
            {
                bindelement.Security.Mode = administrationBaseAddress.Scheme == Uri.UriSchemeHttps
                    ? BasicHttpSecurityMode.Transport
                    : BasicHttpSecurityMode.TransportCredentialOnly;
            }
        }

        private static Uri CreateAddress(Uri address, Type contractType)
        {
            string contractName = contractType.Name;
            UriBuilder uriBuilder = new UriBuilder(address);
            uriBuilder.Path = CombinePath(uriBuilder.Path, contractName);
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Trims all trailing slashes from the base and all leading slashes from the relative part,
        /// so exactly one slash joins them, e.g. "/a//" and "/b" give "/a/b".
        /// </summary>
        private static string CombinePath(string basePath, string relativePath)
        {
            basePath = basePath.TrimEnd('/');
            relativePath = relativePath.TrimStart('/');
            return string.Format(CultureInfo.InvariantCulture, PathFormat, basePath, relativePath);
        }

        /// <summary>
        /// Looks up the scheme in SecurityModeURi. Uri.Scheme is lowercase, which matches the
        /// Uri.UriScheme constants used as keys. Schemes not in the map return an empty string
        /// rather than null.
        /// </summary>
        private static string GetBinging(Uri address)
        {
            string bindingName = null;

            if (address.Scheme != null && SecurityModeURi.TryGetValue(address.Scheme, out bindingName))
            {
                return bindingName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Four entries. The pipe scheme maps to the resource NetTcpMessageSecurity, and http and
        /// https share one binding name.
        /// </summary>
        private static IDictionary<string, string> CreateSecurityModeURI()
        {
            return new Dictionary<string, string> {
                { Uri.UriSchemeNetPipe, Resources.NetTcpMessageSecurity},
                { Uri.UriSchemeNetTcp, Resources.NetTcpTransportSecurity },
                { Uri.UriSchemeHttp, Resources.BasicHttpMessageSecurity },
                { Uri.UriSchemeHttps, Resources.BasicHttpMessageSecurity }};
        }

        /// <summary>
        /// Runs once per builder through the field initializer. It sets file names only; node, URL
        /// and item key stay unset because GetConfigurationParameters supplies them.
        /// </summary>
        private static ManagedObjectConfiguration.Parameters CreateConfigurationParameters()
        {
            ManagedObjectConfiguration.Parameters parameters = new ManagedObjectConfiguration.Parameters
            {
                RealTimeConfigFileName = Resources.RealtimeConfigFileName,
                AuditConfigFileName = Resources.AuditConfigFileName,
                ProviderConfigFileName = Resources.ProviderConfigFileName,
                ServiceConfigFileName = Resources.ServiceConfigFileName,
                EventReceiverConfigFileName = Resources.EventReceiverConfigFileName,
                ExcludedWebApplicationsFileName = Resources.ExcludedWebApplicationsFileName,
                ExcludedSiteCollectionsFileName = Resources.ExcludedSiteCollectionsFileName,
                ExcludedViewSiteCollectionsFileName = Resources.ExcludedViewSiteCollectionsFileName,
                ExcludedViewItemLocationsFileName = Resources.ExcludedViewItemLocationsFileName,
                ExcludedSitItemLocationsFileName = Resources.ExcludedSitItemLocationsFileName,
                ExcludedSitScFileName = Resources.ExcludedSitScFileName,
                ExcludedAccountsFileName = Resources.ExcludedAccountsFileName,
                ExcludedEventLogFileName = Resources.ExcludedEventLogFileName,
                DeploymentDataFileName  = Resources.DeploymentDataFileName,
                IncludedSiteCollectionsFileName = Resources.IncludedSiteCollectionsFileName,
                IncludedViewSitesFileName = Resources.IncludedViewSitesFileName
            };

            return parameters;
        }

        /// <summary>
        /// Creates new objects on each call and touches no files. A single LinesFileContextLoader
        /// backs every line-based loader, including the one wrapped for event log IDs. One XML
        /// storage serves both audit and realtime configurations. Only the UI omits loader depends
        /// on itemKey.
        /// </summary>
        public static ManagedObjectConfiguration.Instances GetDefaultInstances(HostItemKey itemKey)
        {
            XmlFileContextStorage<DeploymentData> xmlDeploymentDataFileContextStorage = new XmlFileContextStorage<DeploymentData>();
            XmlFileContextStorage<AuditConfiguration> xmlAuditConfigurationFileContextStorage = new XmlFileContextStorage<AuditConfiguration>();
            LinesFileContextLoader linesFileContextLoader = new LinesFileContextLoader();

            ManagedObjectConfiguration.Instances instances = new ManagedObjectConfiguration.Instances
            {
                DeploymentDataStorage = xmlDeploymentDataFileContextStorage,
                ExcludedAccountsLoader = linesFileContextLoader,
                ExcludeUIOmitsLoader = new UIOmitsLoader.UIOmitsLoader(itemKey, OmitType.SPAAuditing, log),
                ExcludedEventLogsLoader = new ConvertingStringToIntLoaderWrapper<string>(linesFileContextLoader),
                AuditConfigurationStorage = xmlAuditConfigurationFileContextStorage,
                ExludedSiteCollectionsLoader = linesFileContextLoader,
                RealtimeConfigurationStorage = xmlAuditConfigurationFileContextStorage,
                ExcludedWebApplicationsLoader = linesFileContextLoader,
                ExcludedViewItemLocationsLoader = linesFileContextLoader,
                ExcludedSitItemLocationsLoader = linesFileContextLoader,
                ExcludedSitScLoader = linesFileContextLoader,
                ExcludedViewSiteCollectionsLoader = linesFileContextLoader,
                IncludedSiteCollectionsLoader = linesFileContextLoader,
                IncludedViewSitesLoader = linesFileContextLoader
            };

            return instances;
        }

        /// <summary>
        /// No port is set on the builder, so the address carries none. The path is "/" plus the
        /// pipe name.
        /// </summary>
        private static Uri CreatePipeBaseAddress(string pipeName)
        {
            UriBuilder uriBuilder = new UriBuilder
            {
                Host = PipeHostName,
                Scheme = Uri.UriSchemeNetPipe
            };

            uriBuilder.Path = CreateServicePath(pipeName);
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Uses the machine's DNS host name rather than localhost, with the configured event port.
        /// The UriBuilder Port setter throws if the port is below -1 or above 65535.
        /// </summary>
        private static Uri CreateTcpBaseAddress(string pipeName, int port)
        {
            UriBuilder uriBuilder = new UriBuilder
            {
                Host = Dns.GetHostName(),
                Scheme = Uri.UriSchemeNetTcp
            };

            uriBuilder.Path = CreateServicePath(pipeName);
            uriBuilder.Port = port;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Prefixes the name with one slash, e.g. "SpaPipe" gives "/SpaPipe". The name itself is
        /// not trimmed.
        /// </summary>
        private static string CreateServicePath(string name)
        {
            return string.Format(CultureInfo.InvariantCulture, PathFormat, string.Empty, name);
        }
    }
}
