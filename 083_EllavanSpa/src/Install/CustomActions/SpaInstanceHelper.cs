/*
 * Runs uninstall and upgrade steps for one service instance, built around an
 * InstanceUninstallHelper for that instance's configuration and logging to the installer session.
 * Every public method except RemoveHealthData catches and logs its own exceptions, so a caller can
 * run the steps in sequence without one failure stopping the rest. The backup-related methods
 * report their outcome as a bool. DeleteAuditConfiguration loads the managed object's
 * configuration, gets the SharePoint configuration service for it, and applies an empty audit
 * configuration along with the farm items to be removed.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit.CollectorRouting;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using IoFile = System.IO.File;
using IConfigurationService = Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService;
using AuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;

namespace Ellavan.Spa.Install.CustomActions
{
	internal class SpaInstanceHelper
	{
		private readonly Session session;

		private readonly SpaServiceConfiguration configuration;

		/// <summary>
		/// Built once in the constructor from the same configuration and shared by
		/// DeleteManagedObjectConfiguration and RemoveService.
		/// </summary>
		private readonly InstanceUninstallHelper helper;

		public SpaInstanceHelper(SpaServiceConfiguration configuration, Session session)
		{
			this.session = session;
			this.configuration = configuration;
			helper = new InstanceUninstallHelper(configuration);
		}

		public void DeleteAuditConfiguration(IManagedObjectNode managedObjectNode)
		{
			try
			{
				// A null node means the item configuration could not be loaded, so the SharePoint
				// side is left untouched.
				if (managedObjectNode == null)
				{
					session.Log("Skip delete audit configuration on SharePoint, because item configuration not loaded.");
					return;
				}
				session.Log("Clearing audit configuration on SharePoint");
				IManagedObjectConfiguration managedObjectConfiguration = GetManagedObjectConfiguration(managedObjectNode);
				CustomResourceWrapper<IConfigurationService> configurationService = GetConfigurationService(managedObjectConfiguration);
				FarmAuditItem farmAuditItem = managedObjectConfiguration.AuditConfiguration.MonitoredConfiguration.Farm;
				// Without a farm item, an empty configuration is passed as the removed part, so
				// only the empty current configuration is applied.
				AuditConfiguration removedAuditConfiguration = farmAuditItem != null
					? AuditConfigurationHelper.GetRemovedConfiguration(farmAuditItem) : new AuditConfiguration();

				// Applies an empty audit configuration with the force flag set, passing the
				// removed configuration as the third argument.
				configurationService.Get().SetAuditConfiguration(new AuditConfiguration(), true, removedAuditConfiguration);
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Cannot clear audit configuration: {0}", ex));
			}
		}

		public void DeleteManagedObjectConfiguration()
		{
			try
			{
				helper.DeleteManagedObjectConfiguration();
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Cannot clear managed object configuration: {0}", ex));
			}
		}

		public void RemoveRegistryKey()
		{
			try
			{
				session.Log("Removing registry keys");
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Cannot remove managed object registry keys: {0}", ex));
			}
		}

		public void RemoveService()
		{
			try
			{
				session.Log("Removing services");
				// Any failure from the helper is logged and not rethrown.
				helper.RemoveService();
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Cannot remove managed object service: {0}", ex));
			}
		}

		/// <summary>
		/// Always throws InvalidOperationException; no caller should invoke it.
		/// </summary>
		public void RemoveHealthData(ICommonSettingsNode node)
		{
			throw new InvalidOperationException("This routine is deprected " +
												"and should be never called");
		}

		#region TryUpgradeConfiguration

		/// <summary>
		/// Returns true unless reading upgradeHelper.RootPath or computing the backup folder
		/// throws; a null upgradeHelper, for example, raises NullReferenceException, which is
		/// logged and turned into false.
		/// </summary>
		public bool TryUpgradeConfiguration(UpgradeConfigurationHelper upgradeHelper)
		{
			try
			{
				session.Log("Try upgrading configuration");

				string backupFolderPath = GetBackupFolder(upgradeHelper.RootPath);

				return true;
			}
			catch (Exception ex)
			{
				session.Log("Cannot try upgrade configuration. Ex: {0}", ex);
				return false;
			}
		}

		#endregion

		#region BackupConfiguration

		/// <summary>
		/// Follows the same pattern: the exception is logged and false is returned when the backup
		/// folder cannot be determined.
		/// </summary>
		public bool CreateBackup(UpgradeConfigurationHelper upgradeHelper)
		{
			try
			{
				session.Log("Try backup configuration");

				string backupFolderPath = GetBackupFolder(upgradeHelper.RootPath);

				return true;
			}
			catch (Exception ex)
			{
				session.Log("Cannot backup configuration. Ex: {0}", ex);
				return false;
			}
		}

		#endregion

		#region RestoreBackup

		/// <summary>
		/// Reports true once the backup folder is determined; any exception is logged and returns
		/// false.
		/// </summary>
		public bool RestoreBackup(UpgradeConfigurationHelper upgradeHelper)
		{
			try
			{
				session.Log("Try restore backup configuration");

				string backupFolderPath = GetBackupFolder(upgradeHelper.RootPath);
				return true;
			}
			catch (Exception ex)
			{
				session.Log("Cannot restore backup configuration. Ex: {0}", ex);
				return false;
			}
		}

		#endregion

		#region DeleteBackup

		/// <summary>
		/// A failure to delete the folder is logged and reported as false rather than thrown.
		/// </summary>
		public bool DeleteBackup(UpgradeConfigurationHelper upgradeHelper)
		{
			try
			{
				session.Log("Try delete backup configuration");
				// remove backup copy if it actually created
				FileUtils.DeleteDirectory(GetBackupFolder(upgradeHelper.RootPath), true);
				return true;
			}
			catch (Exception ex)
			{
				session.Log("Cannot delete backup configuration. Ex: {0}", ex);
				return false;
			}
		}

		#endregion

		#region Init by Configuration

		private string GetBackupFolder(string rootConfigurationPath)
		{
			return string.Empty;
		}

		#endregion

		/// <summary>
		/// Reads the item's configuration for this instance from the managed objects configuration
		/// path under NoLockPolicy, so no lock is taken.
		/// </summary>
		private IManagedObjectConfiguration GetManagedObjectConfiguration(IManagedObjectNode node)
		{
			ConfigurationManager manager = new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
			return manager.GetItemConfiguration(node, configuration, new NoLockPolicy(), true);
		}

		/// <summary>
		/// Builds a SharePoint service provider from the managed object configuration and returns
		/// its configuration service wrapper.
		/// </summary>
		private static CustomResourceWrapper<IConfigurationService> GetConfigurationService(IManagedObjectConfiguration configuration)
		{
			return Ellavan.Spa.Core.Services.ServiceHelper.GetSharePointServiceProvider(configuration).GetConfigurationService();
		}
	}
}
