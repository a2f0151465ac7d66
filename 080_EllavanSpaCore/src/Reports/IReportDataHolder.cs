/*
 * Declares the report data contracts: a visitor with one Visit overload per holder type, report
 * data exposing audit, security, view and snapshot-change sequences, and an accessor over snapshot
 * data sets.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Reports
{
	/// <summary>
	/// Dispatches on the two holder types; a new holder type needs a new overload here, which every
	/// visitor must then implement.
	/// </summary>
	public interface IReportDataHolderVisitor
	{
		void Visit(DirectoryReportDataHolder report);
		void Visit(CompressedReportDataHolder report);
	}

	public interface IReportData<TKey, TPosition>
	{
        IEnumerable<DataStorageItem<TKey, Event, TPosition>> GetAuditEvents();
        IEnumerable<DataStorageItem<TKey, SecurityEvent, TPosition>> GetSecurityEvents();
        IEnumerable<DataStorageItem<TKey, ViewEvent, TPosition>> GetViewEvents();

        IEnumerable<DataStorageItem<TKey, SnapshotChange, TPosition>> GetSnapshotChanges();
	}

    public interface ISnapshotAccessor
    {
        IDataSetAccessor<FarmData> GetFarmData();
        IDataSetAccessor<WebAppData> GetWebAppsData();
        IDataSetAccessor<SiteData> GetSitesData();
        IDataSetAccessor<ServerData> GetServersData();

        /// <summary>
        /// These members manage the snapshot store as a whole, apart from the per-data-set getters
        /// above.
        /// </summary>
        void Create();
        bool Exists { get; }
        void Delete();
        void MoveTo(ISnapshotAccessor dest);
        bool Validate();
    }
}
