/*
 * Builds, validates and upgrades the managed-object configuration of each host item, kept in a
 * subfolder of the root path. Every operation makes a ManagedObjectConfigurationBuilder for the
 * item's key and directory, then reads parameters from it or has it create or upgrade the stored
 * content. Loaded and newly created configurations are wrapped in a
 * ManagedObjectConfigurationCache, refreshed at the common configuration's
 * UpdateAuditConfigPeriod. Upgrades step the item one version at a time up to CurrentVersion and
 * record each finished step on the item.
 */
using System;
using System.Globalization;
using System.IO;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;

namespace Ellavan.Spa.Core.Configurations
{
	public class ConfigurationManager : ManagedObjectConfigurationManager<IManagedObjectConfiguration, IManagedObjectNode,HostItemConfiguration<HostItemKey> >
	{
		/// <summary>
		/// One logger shared by all instances, used for validation and upgrade messages.
		/// </summary>
		private static readonly ILog mLog = LogManager.GetCurrentClassLogger();

		public ConfigurationManager(string rootPath)
			: base(rootPath)
		{
		}

		/// <summary>
		/// Loads an existing configuration from the item's stored parameters plus the default
		/// instances for its key, honouring the caller's lock policy and lazy-loading choice.
		/// </summary>
		protected override IManagedObjectConfiguration GetManagedObjectConfigurationCore(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item,
			ILockPolicy lockPolicy, bool lazyLoading)
		{
			var parameters = GetItemConfigurationParameters(managedObject, item);

			var instances = ManagedObjectConfigurationBuilder.GetDefaultInstances(item.Key);

			var configuration = new ManagedObjectConfiguration(parameters, instances, lockPolicy, lazyLoading);
			// The cache refresh period comes from the configuration it wraps, so it is read only
			// after that configuration is built.
			return new ManagedObjectConfigurationCache(configuration, configuration.CommonConfiguration.UpdateAuditConfigPeriod);
		}

		protected override string GetItemDirectory(HostItemConfiguration<HostItemKey> item)
		{
			return Path.Combine(RootPath, item.FolderName);
		}

		protected override void ValidateParameters(string managedObjectName, HostItemConfiguration<HostItemKey> item)
		{
			base.ValidateParameters(managedObjectName, item);

			// GetItemDirectory combines RootPath with FolderName, so an empty folder name would
			// point the item at the root itself.
			if (string.IsNullOrEmpty(item.FolderName))
			{
				throw new ArgumentException("Subfolder name is null or empty.");
			}
		}

		protected override string GetItemName(HostItemConfiguration<HostItemKey> item)
		{
			return item.Key.ItemValue;
		}

		/// <summary>
		/// UpgrateConfiguration moves items up to this number.
		/// </summary>
		public override int CurrentVersion
		{
			get { return 2; }
		}

		/// <summary>
		/// Builds a temporary configuration with no locking and lazy loading off, then validates
		/// it; nothing is cached or returned.
		/// </summary>
		public void ValidateConfiguration(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
		{
			if (managedObject == null)
			{
				throw new ArgumentNullException("managedObject");
			}

			var parameters = GetItemConfigurationParameters(managedObject, item);
			var mInstances = ManagedObjectConfigurationBuilder.GetDefaultInstances(item.Key);

			mLog.DebugFormat(CultureInfo.InvariantCulture, "Validating configuration of {0}. Not valid values will be replaced with default values.", managedObject.ManagedObjectName);

			var configuration = new ManagedObjectConfiguration(parameters, mInstances, new NoLockPolicy(), false);
			configuration.ValidateConfiguration();
		}

		public string GetExcludedEventLogFileName(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
		{
			var parameters = GetItemConfigurationParameters(managedObject, item);
			return parameters.ExcludedEventLogFileName;
		}

        public string GetProviderConfigFileName(HostItemConfiguration<HostItemKey> item)
        {
            // Passes null as the managed object, since only the file name is read from the
            // parameters.
            var parameters = GetItemConfigurationParameters(null, item);
            return parameters.ProviderConfigFileName;
        }


		/// <summary>
		/// Returns false when the item is already at CurrentVersion. Otherwise it runs each later
		/// step in order, e.g. version 0 runs steps 1 and 2. An item whose version is above
		/// CurrentVersion skips the loop but still returns true.
		/// </summary>
		public bool UpgrateConfiguration(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item, ILockPolicy lockPolicy)
		{
			var itemVersion = item.Version;
			if (itemVersion == CurrentVersion)
				return false;

			var configurationDirectory = GetItemDirectory(item);
			var configurationBuilder = new ManagedObjectConfigurationBuilder(managedObject, item.Key, configurationDirectory, item.Key.ItemValue);
			// One identifier is generated per call and shared by every step of this upgrade.
			var managedObjectUid = GenerateConfigurationId();

			for (var version = itemVersion + 1; version <= CurrentVersion; version++)
			{
				try
				{
					configurationBuilder.UpgradeConfiguration(managedObjectUid, version, lockPolicy);
					// Version is written only after its step succeeds, so on failure the item
					// keeps the last completed version and the exception is rethrown after
					// logging.
					item.Version = version;
					mLog.Info(string.Format("Configuration of item {0} ({1}) was successfully updated to version {2}.", item.Key, item.DisplayName, version));
				}
				catch (Exception e)
				{
					mLog.Error(string.Format("Upgrading configuration of item {0} ({1}) to version {2} failed. {3}", item.Key, item.DisplayName, version, e));
					throw;
				}
			}

			return true;
		}

		internal ManagedObjectConfiguration.Parameters GetItemConfigurationParameters(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
		{
			var itemName = item.Key.ItemValue;
			var configurationBuilder = new ManagedObjectConfigurationBuilder(managedObject, item.Key, GetItemDirectory(item), itemName);
			return configurationBuilder.GetConfigurationParameters();
		}

		private static string GenerateConfigurationId()
		{
			return Guid.NewGuid().ToString();
		}
		/// <summary>
		/// Creates fresh content under the given path rather than GetItemDirectory, with a new GUID
		/// as its id.
		/// </summary>
		protected override IManagedObjectConfiguration CreateManagedObjectConfigurationContent(string path, IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item, ILockPolicy lockPolicy)
		{
			var id = GenerateConfigurationId();
			var configurationBuilder = new ManagedObjectConfigurationBuilder(managedObject, item.Key, path, item.Key.ItemValue);
			var configuration = configurationBuilder.Create(id, lockPolicy);
			return new ManagedObjectConfigurationCache(configuration, configuration.CommonConfiguration.UpdateAuditConfigPeriod);
		}
	}
}
