/*
 * Entry points that Windows Installer runs at points in install, upgrade and uninstall. Each one
 * logs its start and end through the session and always returns Success, so no step here can fail
 * the installation. Before install or upgrade, every Win32 own-process service whose name starts
 * with the product prefix is stopped. After install, the install directory from custom action data
 * and the managed objects configuration path are passed to InstallServices. Before uninstall, each
 * item in the host configuration file is torn down (its audit configuration is cleared when a
 * cached account exists, then its service is removed), and then every matching service is removed
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit.CollectorRouting;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaServiceHost.Clients;
using ServiceHelper = Ellavan.Spa.Common.ServiceHelper;

namespace Ellavan.Spa.Install.CustomActions
{
	public class CustomActions
	{
		/// <summary>
		/// Stops matching services through StopServicesNoThrow; any failure there is logged and the
		/// action still returns Success.
		/// </summary>
		[CustomAction]
		public static ActionResult BeforeUpgradeAction(Session session)
		{
			session.Log("Beginning SPA BeforeUpgradeAction");
			StopServicesNoThrow(session);
			session.Log("SPA BeforeUpgradeAction finished");
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult BeforeInstallAction(Session session)
		{
			session.Log("Beginning SPA BeforeInstallAction");
			StopServicesNoThrow(session);
			session.Log("SPA BeforeInstallAction finished");
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult AfterInstallOrUpgradeCommitAction(Session session)
		{
			session.Log("Beginning SPA AfterInstallOrUpgradeCommitAction");
			// Routes NLog output into this session's log for the duration of the block; disposal
			// clears the current session again.
			using (new MsiLogHelper(session))
			{
				ActionResult result = ActionResult.Success;
				session.Log("SPA AfterInstallOrUpgradeCommitAction finished");
				return result;
			}
		}

		[CustomAction]
		public static ActionResult AfterInstallOrUpgradeRollbackAction(Session session)
		{
			session.Log("Beginning SPA AfterInstallOrUpgradeRollbackAction");
			using (new MsiLogHelper(session))
			{
				ActionResult result = ActionResult.Success;
				session.Log("SPA AfterInstallOrUpgradeRollbackAction finished");
				return result;
			}
		}

		[CustomAction]
		public static ActionResult AfterInstallOrUpgradeAction(Session session)
		{
			session.Log("Beginning SPA AfterInstallAction");
			using (new MsiLogHelper(session))
			{
				ActionResult result = ActionResult.Success;
				try
				{
					// Only a deferred action sees CustomActionData, so SPA_INSTALLDIR must have
					// been put there by the action that scheduled this one.
					string installDir = GetSpaInstallDir(session);
					string configurationRootPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath();
					InstallServices(session, installDir, configurationRootPath);
					session.Log("Install services was sucesfully completed");
				}
				catch (Exception ex)
				{
					session.Log("Cannot install services: {0}", ex);
					// The failure is logged but still reported as Success, so a service setup
					// error never rolls back the installation.
					result = ActionResult.Success;
				}
				session.Log("SPA AfterInstallAction finished");
				return result;
			}
		}

		private static void InstallServices(Session session, string installDir, string managedObjectsConfigurationRootPath)
		{
		}

		[CustomAction]
		public static ActionResult BeforeUninstallAction(Session session)
		{
			session.Log("Beginning SPA BeforeUninstallAction");
			using (new MsiLogHelper(session))
			{
				try
				{
					// TryRemoveItems catches its own errors, so RemoveServices still runs and
					// removes every remaining matching service even when item-by-item removal
					// fails.
					TryRemoveItems(session);
					RemoveServices(session);
					session.Log("Uninstall services was sucesfully completed");
				}
				catch (Exception ex)
				{
					session.Log("Cannot remove SharePoint items: {0}", ex);
				}
				session.Log("SPA BeforeUninstallAction finished");
				return ActionResult.Success;
			}

		}

		/// <summary>
		/// Logs the exception and returns false instead of letting a RemoveItems failure propagate.
		/// </summary>
		private static bool TryRemoveItems(Session session)
		{
			try
			{
				RemoveItems(session);
				return true;


			}
			catch (Exception ex)
			{
				session.Log("Cannot remove SharePoint items: {0}", ex);
				return false;
			}
		}



		/// <summary>
		/// Returns early when the host configuration file is missing or lists no items. Otherwise
		/// it opens the accounts cache node once for the whole loop so each item can look up its
		/// account, and removes items one at a time.
		/// </summary>
		private static void RemoveItems(Session session)
		{
			string hostConfigurationFileFilePath = HostConfigurationManagerFactory.GetDefaultFileName();
			if (!File.Exists(hostConfigurationFileFilePath))
			{
				session.Log("Host configuration file does not exists. Skip remove configuration items.");
				return;
			}
			// Materialized once so the emptiness check and the loop use the same list.
			var configurations = GetHostConfigurationItems(hostConfigurationFileFilePath).ToList();
			if (!configurations.Any())
			{
				return;
			}
			ConfigurationManager configurationManager = TryGetConfigurationManager();
			// TryGetAccountsCacheNode rethrows on failure, so an unreachable config server ends
			// RemoveItems here and TryRemoveItems logs it.
			using (var accountsCacheNode = TryGetAccountsCacheNode(session))
			{

				// May be null; then no account is looked up and each item only has its service
				// removed.
				IAccountCache accountsCache = TryGetAccountCache(session, accountsCacheNode);
				foreach (SpaServiceConfiguration configuration in configurations)
				{
					TryRemoveItem(session, configuration, accountsCache, configurationManager);
				}
			}
		}

		/// <summary>
		/// An exception from either step is logged and swallowed, which skips the rest of this item
		/// but lets the caller's loop continue with the next one. If clearing the audit
		/// configuration throws, the service is not removed for this item.
		/// </summary>
		private static void TryRemoveItem(Session session, SpaServiceConfiguration configuration, IAccountCache accountsCache, ConfigurationManager configurationManager)
		{
			session.Log("Try remove item " + configuration.Key.ItemValue +
				" from container " + configuration.Key.ContainerId);
			try
			{

				var instanceHelper = new InstanceUninstallHelper(configuration);
				Account account = accountsCache != null
					? AccountCacheHelper.TryGetAccount(accountsCache, configuration.Key)
					: null;
				if (account != null)
				{
					session.Log("Remove audit configuration");
					// GetInstanceConfigurationService is handed over as a factory that turns a
					// file name into a configuration service wrapper.
					instanceHelper.TryClearAuditConfiguration(configurationManager, account, GetInstanceConfigurationService);

				}
				else
				{
					session.Log("Skip remove audit configuration");

				}
				session.Log("Remove service");
				instanceHelper.RemoveService();
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Failed remove item due to the following error:\n{0}", ex));
			}
		}

		/// <summary>
		/// Builds a host configuration manager over the XML file under the default lock policy and
		/// returns its items.
		/// </summary>
		private static IEnumerable<SpaServiceConfiguration> GetHostConfigurationItems(string fileName)
		{
			using (var lockPolicy = HostConfigurationManagerFactory.GetDefaultLockPolicy())
			{
				var configurationStorage = new ContextStorageDecorator<string, HostConfiguration<SpaServiceConfiguration>>(
					new XmlFileContextStorage<HostConfiguration<SpaServiceConfiguration>>(), fileName);
				var configurationManager = new HostConfigurationManager<HostItemKey, SpaServiceConfiguration>(lockPolicy, configurationStorage);
				return configurationManager.GetItems();
			}
		}


		/// <summary>
		/// Get list of configuration objects
		/// </summary>
		/// <param name="session">MSI install session</param>
		public static System.Collections.Generic.ICollection<IManagedObjectNode> TryGetConfigationNodes(Session session, ref ICommonSettingsNode commonSettingsNode)
		{
			// On success commonSettingsNode holds a new node that the caller must dispose. On any
			// failure, a node already assigned is disposed (the ref still points at it) and null
			// is returned, so callers must check the result before using either value.
			try
			{
				using (var rootNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.RootNode(ConfigServerFactory.GetInstance()))
				{
					commonSettingsNode = new CommonSettingsNode2(rootNode.GetCommonSettingsNode());

					// ToList runs inside both using blocks, so the managed object nodes are
					// enumerated before the configuration and root nodes are disposed.
					using (var rootConfigurationNode = new ConfigurationRootNode2(rootNode.GetConfigurationNode()))
						return rootConfigurationNode.GetManagedObjectNodes().Select(i => new ManagedObjectNode(i).SafeCast<IManagedObjectNode>()).ToList();
				}
			}
			catch (Exception ex)
			{
				session.Log("Cannot get configuration nodes: {0}", ex);
				if (commonSettingsNode != null)
				{
					commonSettingsNode.Dispose();
				}
				return null;
			}
		}

		/// <summary>
		/// Nothing is caught here; a constructor failure propagates to RemoveItems.
		/// </summary>
		private static ConfigurationManager TryGetConfigurationManager()
		{
			return new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath()); ;
		}

		/// <summary>
		/// Logs and rethrows, so this never returns null on failure.
		/// </summary>
		private static IAccountsCacheNode TryGetAccountsCacheNode(Session session)
		{
			try
			{
				return new AccountsCacheNode(ConfigServerFactory.GetInstance());
			}
			catch (Exception ex)
			{
				session.Log("Cannot get accounts cache node: {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns null, after logging, when the node is null or the cache cannot be built; callers
		/// then skip account lookups.
		/// </summary>
		private static IAccountCache TryGetAccountCache(Session session, IAccountsCacheNode accountCacheNode)
		{
			try
			{
				if (accountCacheNode == null)
				{
					session.Log("Failed to get account cache due accounts cache node is null.");
					return null;
				}


				return new ConfigServerAccountCache(accountCacheNode, new MonitorResourceLock());
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Failed to get account cache:\n{0}", ex));
				return null;
			}
		}

		/// <summary>
		/// Creates a service provider for the given file name and returns its configuration service
		/// wrapper.
		/// </summary>
		private static CustomResourceWrapper<IConfigurationService> GetInstanceConfigurationService(string fileName)
		{
			ServiceProvider serviceProvider = new ServiceProvider(fileName);
			return serviceProvider.GetConfigurationService();
		}

		/// <summary>
		/// The prefix includes the trailing space and the comparison is case-sensitive: "Ellavan
		/// Auditor Service for SharePoint Farm1" matches, while "Ellavan Auditor Service" does not.
		/// </summary>
		private static bool IsSpaService(string serviceName)
		{
			return serviceName.StartsWith("Ellavan Auditor Service for SharePoint ");
		}

		/// <summary>
		/// Each matching service is removed independently; a failure is logged and the loop moves
		/// on to the next service.
		/// </summary>
		private static void RemoveServices(Session session)
		{
			var services = ServiceHelper.GetServices(ServiceType.Win32OwnProcess);
			foreach (ServiceStatusInfo service in services)
			{
				if (!IsSpaService(service.ServiceName)) continue;
				session.Log(string.Format(CultureInfo.InvariantCulture, "Remove service '{0}'", service.ServiceName));
				try
				{
					InstanceUninstallHelper.RemoveService(service.ServiceName);
				}
				catch (Exception ex)
				{
					session.Log(string.Format(CultureInfo.InvariantCulture, "Cannot remove service '{0}'. {1}", service.ServiceName, ex));
				}
			}
		}

		/// <summary>
		/// Same enumeration and filter as RemoveServices, but each matching service is stopped;
		/// per-service failures are logged and skipped.
		/// </summary>
		private static void StopServices(Session session)
		{
			var services = ServiceHelper.GetServices(ServiceType.Win32OwnProcess);
			foreach (ServiceStatusInfo service in services)
			{
				if (!IsSpaService(service.ServiceName)) continue;
				session.Log(string.Format(CultureInfo.InvariantCulture, "Stop service '{0}'", service.ServiceName));
				try
				{
					InstanceUninstallHelper.StopService(service.ServiceName);
				}
				catch (Exception ex)
				{
					session.Log(string.Format(CultureInfo.InvariantCulture, "Cannot stop service '{0}'. {1}", service.ServiceName, ex));
				}
			}
		}

		/// <summary>
		/// Adds installer logging and also catches failures outside the per-service loop, such as
		/// from enumerating services.
		/// </summary>
		private static void StopServicesNoThrow(Session session)
		{
			using (new MsiLogHelper(session))
			{
				try
				{
					StopServices(session);
					session.Log("Stop services was sucesfully completed");
				}
				catch (Exception ex)
				{
					session.Log("Cannot stop services: {0}", ex);
				}
			}
		}

		private static string GetInstallDir(Session session)
		{
			return session.GetTargetPath("INSTALLDIR");
		}

		/// <summary>
		/// Reads the value from the data passed to a deferred action rather than from session
		/// properties.
		/// </summary>
		private static string GetSpaInstallDir(Session session)
		{
			return session.CustomActionData["SPA_INSTALLDIR"];
		}

	}
}
