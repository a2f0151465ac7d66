/*
 * Owns the on-disk caches under one directory: per-site SharePoint groups and roles as persistent
 * keyed collections, and a cache manager for view events. Every store shares a data set accessor
 * factory set to version 2.0 and UTF-8 without byte order mark, and each gets its own
 * MonitorResourceLock. The manager hands out the stores and disposes them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit
{
	public sealed class CacheDataManager : ICacheDataManager, IDisposable
	{
		private readonly IPersistentKeyedValueCollection<SiteKey, string, SharePointGroup> _siteGroups;

		private readonly IPersistentKeyedValueCollection<SiteKey, long, SharePointRole> _siteRoles;

		private readonly EventCacheManager<ViewEvent, CustomSharePointEvent> _viewEvents;

		private readonly string _cacheDirectory;

		private readonly string _groupsFilePath;

		private readonly string _rolesFilePath;

		private readonly string _siteGraphFilePath;

		private readonly string _eventsDirectory;

		private readonly static Version _version = new Version("2.0");

		private readonly static Encoding _fileEncoding = new UTF8Encoding(false);

		/// <summary>
		/// The caches under the folder: the sites' groups and roles (each saved after the given
		/// number of changes; read now where loadData is set) and the view events.
		/// </summary>
		public CacheDataManager(string cacheDirectory, int saveChangesLimit, bool loadData)
		{
			_cacheDirectory = cacheDirectory;
			// Creates the directory and any missing parents before a path under it is used; an
			// existing directory is left as is.
			Directory.CreateDirectory(cacheDirectory);
			// Names come from the same static methods exposed through ICacheDataManager, so for a
			// folder C:\cache the groups file is C:\cache\Groups.dat and the roles file
			// C:\cache\Roles.dat.
			_groupsFilePath = Path.Combine(cacheDirectory, GetGroupsCollectionName() + ".dat");
			_rolesFilePath = Path.Combine(cacheDirectory, GetRolesCollectionName() + ".dat");
			_siteGraphFilePath = Path.Combine(cacheDirectory, GetSiteGraphFileName());
			_eventsDirectory = Path.Combine(cacheDirectory, GetEventsDirName());
			var dataSetAccessorFactory = new DataSetAccessorFactory(_version, _fileEncoding);
			// Groups are keyed within each site by SharePointGroup.IdSelector and roles by their
			// numeric Id; saveChangesLimit is passed as the collection's capacity argument.
			_siteGroups = GetCollection<SiteKey, string, SharePointGroup>(dataSetAccessorFactory, SharePointGroup.IdSelector, _groupsFilePath, saveChangesLimit, loadData);
			_siteRoles = GetCollection<SiteKey, long, SharePointRole>(dataSetAccessorFactory, r => r.Id, _rolesFilePath, saveChangesLimit, loadData);
			// View events live in the Events subfolder with three separate token files.
			_viewEvents = new EventCacheManager<ViewEvent, CustomSharePointEvent>(_eventsDirectory, "Tokens.dat", "CustomTokens.dat", "RangeTokens.dat", dataSetAccessorFactory, new MonitorResourceLock());
		}

		public IPersistentKeyedValueCollection<SiteKey, string, SharePointGroup> GetGroups()
		{
			return _siteGroups;
		}

		public IPersistentKeyedValueCollection<SiteKey, long, SharePointRole> GetRoles()
		{
			return _siteRoles;
		}

		public void Dispose()
		{
			// Stores are disposed in order; if one throws, those after it are not disposed.
			_siteGroups.Dispose();
			_siteRoles.Dispose();
			_viewEvents.Dispose();
		}

		string ICacheDataManager.GetGroupsCollectionName()
		{
			return GetGroupsCollectionName();
		}

		string ICacheDataManager.GetRolesCollectionName()
		{
			return GetRolesCollectionName();
		}

		public IEventCacheManager<ViewEvent, CustomSharePointEvent> GetViewEventCacheManager()
		{
			return _viewEvents;
		}

		public static string GetGroupsCollectionName()
		{
			return "Groups";
		}

		public static string GetRolesCollectionName()
		{
			return "Roles";
		}

		private static string GetSiteGraphFileName()
		{
			return "Site.dat";
		}

		private static string GetEventsDirName()
		{
			return "Events";
		}

		private static IPersistentKeyedValueCollection<TKey, TValueKey, TValue> GetCollection<TKey, TValueKey, TValue>(DataSetAccessorFactory dataSetAccessorFactory, Func<TValue, TValueKey> getFileKey, string fileName, int memberCapacity, bool loadData)
		{
			IPersistentKeyedValueCollection<TKey, TValueKey, TValue> detach;
			var fileDataSetAccessor = dataSetAccessorFactory.GetDataSet<SerializableKeyValuePair<TKey, ICollection<TValue>>>(fileName, false);
			// The new collection is held by a wrapper in a using block, so if Load throws the
			// wrapper is disposed as the exception leaves; on success Detach takes the collection
			// out and this manager owns it from then on.
			using (var persistentCollectionWrapper = WrappersHelper.CreateResourceWrapper(new PersistentKeyedValueCollection<TKey, TValueKey, TValue>(new MonitorResourceLock(), fileDataSetAccessor, getFileKey, memberCapacity), true))
			{
				if (loadData)
				{
					persistentCollectionWrapper.Get().Load();
				}
				var unmanagedObject = persistentCollectionWrapper.Detach();
				detach = unmanagedObject;
			};
			return detach;
		}
	}
} // namespace Ellavan.Spa.Core.Audit
