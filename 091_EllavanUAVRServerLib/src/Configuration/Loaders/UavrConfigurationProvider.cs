/*
 * Builds a UavrServerConfiguration from ConfigurationHelper reads: audit archive settings and
 * credentials, common settings and the default account. It then adds one ManagedObjectDefinition
 * per managed-object node. Loads are serialized per provider instance, and the total time is
 * logged whether or not loading succeeds. A failure while reading the base settings propagates to
 * the caller after the settings objects are disposed. A failure on a single managed object is
 * logged and that object is left out.
 */
using UAVR.Common;
using Ellavan.AuditCore;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Configuration.Tracker;
using System;
using System.Diagnostics;
using System.Net;
using Ellavan.UAVR.ServerLib.Properties;
using static Ellavan.UAVR.Common.Helpers.FileLocations;

namespace Ellavan.UAVR.ServerLib.Configuration.Loaders
{
	public class UavrConfigurationProvider : IConfigurationProvider<UavrServerConfiguration>
	{
		private readonly ILogger _logger;
		private readonly ILogWriter _logWriter;
		/// <summary>
		/// Guards GetActualConfiguration so two loads on the same provider never overlap.
		/// </summary>
		private readonly object _loadExclusive = new object();

		public UavrConfigurationProvider(ILogger logger, ILogWriter logWriter)
		{
			_logger = logger;
			_logWriter = logWriter;
		}

		public UavrServerConfiguration GetActualConfiguration()
		{
			var stopWatch = Stopwatch.StartNew();
			try
			{
				lock (_loadExclusive)
				{
					return LoadConfiguration();
				}
			}
			finally
			{
				// Stopping and logging in finally records the duration even when LoadConfiguration
				// throws.
				stopWatch.Stop();
				_logger.Info("Whole configuration loading took '{@0}'.", stopWatch.Elapsed);
			}
		}

		private UavrServerConfiguration LoadConfiguration()
		{
			var configHelper = new ConfigurationHelper(_logger, _logWriter);
			AuditArchiveSettings archiveSettings = null;
			AuditArchiveCredentials archiveCredentials = null;
			UavrCommonConfigurationSettings uavrCommonConfiguration = null;

			try
			{
				archiveSettings = configHelper.GetAuditArchiveSettings();
				archiveCredentials = configHelper.GetAuditArchiveCredentials();
				uavrCommonConfiguration = configHelper.GetUavrCommonConfigurationSettings();

				var useCustomShare = uavrCommonConfiguration.UseCustomShare;
				var defaultAccount = configHelper.GetDefaultAccount();

				// Storage credentials are chosen in order. The custom share credentials win when
				// UseCustomShare is true. Otherwise the archive account and password are used if
				// UseCustomAccount is set. If neither flag is set the value stays null.
				NetworkCredential sessionStorageAccount = null;
				if (useCustomShare)
					sessionStorageAccount = uavrCommonConfiguration.VideoShareCustomCredentials;
				else if (archiveSettings.UseCustomAccount)
					sessionStorageAccount = new NetworkCredential(archiveCredentials.Account, archiveCredentials.Password);

				UavrServerConfiguration config = new UavrServerConfiguration(
					archiveSettings.ArchivePath,
					defaultAccount,
					DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm),
					sessionStorageAccount,
					archiveSettings.IsLongTermArchivingEnabled,
					_logger,
					_logWriter);
				AddAllManagedObjects(config);
				return config;
			}
			finally
			{
				// Null-conditional disposal covers a throw that happened before later settings
				// objects were assigned.
				archiveSettings?.Dispose();
				archiveCredentials?.Dispose();
				uavrCommonConfiguration?.Dispose();
			}
		}

		private void AddAllManagedObjects(UavrServerConfiguration uavrConfiguration)
		{
			// This function is all about getting a List of Managed Objects which we want to be audited
			var configHelper = new ConfigurationHelper(_logger, _logWriter);
			foreach (IACNode moNode in configHelper.GetAllManagedObjectNodesWithUavr())
			{
				string moName = moNode.Name;
				// The node's Name is used as the managed-object GUID for the lookup, and the
				// returned node is disposed after each iteration.
				using (UavrConfigurationNode uavrConfigNode = configHelper.GetConfigByManagedObjectGuid(moName))
				{
					try
					{
						var managedObjectConfiguration = configHelper.GetServerConfiguration(uavrConfigNode, moNode);
						var managedObject = new ManagedObjectDefinition(uavrConfiguration, managedObjectConfiguration)
						{
							Name = uavrConfigNode.Guid,
							DisplayName = uavrConfigNode.DisplayName
						};

						foreach (var computer in configHelper.GetComputers(moNode))
						{
							managedObject.AddComputer(computer);
						}

						uavrConfiguration.AddManagedObject(managedObject);
					}
					catch (Exception ex)
					{
						// Logging plus an event-log record replaces the exception, so the loop
						// continues and only this managed object is missing from the
						// configuration.
						_logger.Error("Can not load a configuration model entry", ex);
						_logWriter.AppendRecord(Common.EventLog.EventsHelper.GetCommonErrorWithoutItemEvent(moName, Resources.UavrConfigurationProvider_AddAllManagedObjects_Unable_to_add_this_Managed_Object_to_the_Ellavan_Auditor_configuration__The_Managed_Object_will_no_longer_operable));
					}
				}
			}
		}
	}
}
