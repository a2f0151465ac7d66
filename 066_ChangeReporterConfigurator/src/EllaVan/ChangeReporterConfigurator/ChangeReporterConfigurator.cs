#pragma warning disable SA1649

namespace EllaVan.ChangeReporterConfigurator
{
	using System;
	using System.Collections.Generic;
	using System.Security.Permissions;

	using Ellavan.AuditCore;

	/// <summary>
	/// <para>
	/// Configurator is used to set and load ChangeReporter settings
	/// and subscription for current user.
	/// The new instance should be created by each user.
	/// </para>
	/// <para>
	/// Configurator is a main entry class of the ChangeReporter.
	/// Configurator provides all necessary functionality to work with the
	/// ChangeReporter configuration.
	/// </para>
	/// <para>
	/// Also Configurator provides services for the access to auxiliary
	/// configuration settings (license, version, audit database account, etc.).
	/// </para>
	/// </summary>
	[PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
	public class ChangeReporterConfigurator : IDisposable, IAuditedSystemMetaDataReader
	{
		#region Fields

		private IConfigStoreService configStoreService;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ChangeReporterConfigurator" /> class.
		/// </summary>
		public ChangeReporterConfigurator()
		{
			// LoadOption defaults to All, and a caller may change it before loading.
			this.LoadOption = LoadOption.All;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets configurator LoadOption.
		/// </summary>
		public LoadOption LoadOption { get; set; }

		/// <summary>
		/// Gets underlying config server instance.
		/// </summary>
		public IConfigServer ConfigServer
		{
			get
			{
				// Reading ConfigServer goes through the lazy ConfigStoreService property, so it
				// creates the store service on first use.
				return this.ConfigStoreService.ConfigServer;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Loads whole ChangeReporter configuration.
		/// </summary>
		public void LoadConfiguration()
		{
			// The whole configuration object is replaced on each load. Any reference to the old
			// Configuration keeps the old data. If any read throws, Configuration keeps its
			// previous value.
			this.Configuration = new ChangeReporterConfiguration
			{
				Settings =
				{
					RepositorySettings = this.ConfigStoreService.ReadAuditArchiveSettings(),
					SMTPSettings = this.ConfigStoreService.ReadSmtpSettings(),
					SQLReportingSettings = this.ConfigStoreService.ReadSQLReportingSettings(),
					RetentionSettings = this.ConfigStoreService.ReadDatabaseRetentionSettings()
				},
				Subscriptions = this.ConfigStoreService.ReadSubscriptions(this.NoCriticalErrors)
			};
		}

		/// <summary>
		/// Loads only subscription by its identifier.
		/// </summary>
		/// <param name="subscriptionId">Identifier of subscription to load.</param>
		public void LoadConfiguration(Guid subscriptionId)
		{
			// This overload reads the same global settings as the full load, but only the given
			// subscription, so Subscriptions holds that one item instead of all of them.
			this.Configuration = new ChangeReporterConfiguration
			{
				Settings =
				{
					RepositorySettings = this.ConfigStoreService.ReadAuditArchiveSettings(),
					SMTPSettings = this.ConfigStoreService.ReadSmtpSettings(),
					SQLReportingSettings = this.ConfigStoreService.ReadSQLReportingSettings(),
					RetentionSettings = this.ConfigStoreService.ReadDatabaseRetentionSettings()
				},
				Subscriptions = this.ConfigStoreService.ReadSubscription(subscriptionId, this.NoCriticalErrors)
			};
		}

		/// <summary>
		/// Gets current ChangeReporter configuration.
		/// </summary>
		public ChangeReporterConfiguration Configuration { get; private set; }

		/// <summary>
		/// Errors occurred during no mandatory configuration loading.
		/// For example, If configuration loaded from old config store,
		/// some old v7 built-in lookups will be not supported.
		/// </summary>
		public List<NoCriticalError> NoCriticalErrors { get; private set; } = new List<NoCriticalError>();

		/// <summary>
		/// Gets license service.
		/// </summary>
		/// <returns>License service.</returns>
		public ILicensesService GetLicensesService()
		{
			return this.ConfigStoreService.GetLicensesService();
		}

		/// <summary>
		/// Gets audit archive account service.
		/// </summary>
		/// <returns>Account service.</returns>
		public IAuditArchiveAccountService GetAuditArchiveAccountService()
		{
			return this.ConfigStoreService.GetAuditArchiveAccountService();
		}

		/// <summary>
		/// Gets container service.
		/// </summary>
		/// <returns>Container service.</returns>
		public IContainerService GetContainerService()
		{
			return this.ConfigStoreService.GetContainerService();
		}

		/// <summary>
		/// Reads meta store data from report store.
		/// </summary>
		/// <returns>IEnumerable of AuditedSystemMetaStoreData.</returns>
		public IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore()
		{
			return this.ConfigStoreService.ReadAuditedSystemsMetaStore();
		}
		#endregion

		#region Private methods

		private IConfigStoreService ConfigStoreService
		{
			// The service is created on first access and then reused. Nothing here synchronizes
			// this, so concurrent first calls could each create a service.
			get { return this.configStoreService ?? (this.configStoreService = new ConfigStoreServiceFacade()); }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes configurator.
		/// </summary>
		public void Dispose()
		{
			// Only a service that was actually created is disposed. The field is not reset
			// afterward, so later use of the configurator reuses the disposed service.
			if (this.configStoreService != null)
			{
				this.configStoreService.Dispose();
			}
		}

		#endregion
	}
}
