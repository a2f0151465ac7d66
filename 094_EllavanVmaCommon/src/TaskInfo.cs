using System.Collections.Generic;
using System.Security;
using Ellavan.Vma.Common.Configurations;



namespace Ellavan.Vma.Common
{
    /// <summary>
    ///     Collector task info
    /// </summary>
    public class TaskInfo
	{
		/// <summary>
		/// Settings of one collection task. Most properties read through to the collector
		/// configuration on every access.
		/// </summary>
		private readonly CollectorConfiguration _collectorConfiguration;
		private readonly string _managedObjectGuid;
		private readonly string _managedObjectName;
		private readonly string _folderName;
		private readonly string _scopeItemId;
		private readonly string _scopeItemName;
		private readonly bool _isSit;

		/// <summary>
		/// Repository and archive settings are assigned after construction, and SavePath and
		/// SitSavePath throw until RepositoryConfiguration is set.
		/// </summary>
		private RepositoryConfiguration _repositoryConfiguration;
		private AuditArchiveConfiguration _auditArchiveConfiguration;

		public TaskInfo(
			CollectorConfiguration collectorConfiguration,
			string managedObjectGuid,
			string managedObjectName,
			string folderName,
			string scopeItemId,
			string scopeItemName,
			bool isSit
			)
		{
			_collectorConfiguration = collectorConfiguration;
			_managedObjectGuid = managedObjectGuid;
			_managedObjectName = managedObjectName;
			_folderName = folderName;
			_scopeItemId = scopeItemId;
			_scopeItemName = scopeItemName;
			_isSit = isSit;
		}

		public RepositoryConfiguration RepositoryConfiguration
		{
			get
			{
				return _repositoryConfiguration;
			}

			set
			{
				_repositoryConfiguration = value;
			}
		}

		public AuditArchiveConfiguration AuditArchiveConfiguration
		{
			get
			{
				return _auditArchiveConfiguration;
			}

			set
			{
				_auditArchiveConfiguration = value;
			}
		}

		public AuditTargetsHolder AuditTargets => _collectorConfiguration.CommonConfiguration.AuditTargets;

		

		public IEnumerable<AuditConfiguration.OmitRecord> OmitRecords => _collectorConfiguration.AuditConfiguration.OmitRecords;

		public IEnumerable<AuditConfiguration.OmitRecord> DontOmitRecords => _collectorConfiguration.AuditConfiguration.DontOmitRecords;

		/// <summary>
		/// A task counts as scheduled exactly when the provider is enabled in the common
		/// configuration.
		/// </summary>
		public bool IsTaskScheduled => _collectorConfiguration.CommonConfiguration.ProviderEnabled;

		/// <summary>
		/// ItemValue and ServerName both return the scope item name.
		/// </summary>
		public string ItemValue => ScopeItemName;
		/// <summary>
		///     Name of server
		/// </summary>
		public string ServerName => ScopeItemName;

		/// <summary>
		///     User name used to establish connections
		/// </summary>
		public string UserName => _collectorConfiguration.AuditConfiguration.UserName;

		/// <summary>
		///     Password used to establish connections
		/// </summary>
		public SecureString Password => _collectorConfiguration.AuditConfiguration.Password;

		/// <summary>
		///     Time in seconds to wait a session creation completed.
		/// </summary>
		public int ConnectionTimeout => _collectorConfiguration.AuditConfiguration.ConnectionTimeout;

		public bool LogUnsupportedEventWarning => _collectorConfiguration.AuditConfiguration.LogUnsupportedEventWarning;

		/// <summary>
		///     Configured SSLProtocolMask for current collector.
		/// </summary>
		public int? SslProtocolMask => _collectorConfiguration.AuditConfiguration.SslProtocolMask;

		/// <summary>
		/// Tasks built with the sit flag use the sit path and all others use the collector's own
		/// path, both under the repository's StoreDataPath.
		/// </summary>
		public string SavePath
		{
			get
			{
				if (!_isSit)
				{
					return CollectorConfigStorePaths.GetCollectorOwnPath(this.RepositoryConfiguration.StoreDataPath);
				}

				return SitSavePath;
			}
		}

		public string SitSavePath => CollectorConfigStorePaths.GetCollectorSitPath(this.RepositoryConfiguration.StoreDataPath);

		/// <summary>
		///     Calculated managed object GUID.
		/// </summary>
		public string ManagedObjectGuid => _managedObjectGuid;

		/// <summary>
		///     Calculated managed object name.
		/// </summary>
		public string ManagedObjectName => _managedObjectName;

		/// <summary>
		///     Calculated folder name.
		/// </summary>
		public string FolderName => _folderName;

		/// <summary>
		///     Calculated scope item ID.
		/// </summary>
		public string ScopeItemId => _scopeItemId;

		/// <summary>
		/// Calulated Scope item name. 
		/// </summary>
		public string ScopeItemName => _scopeItemName;
	}


}
