/*
 * Builds audit item objects for a snapshot, a farm, a web application, a site collection and a
 * web, copying identity fields from the source and applying defaults held by the base class.
 * Snapshot, site and web items go through Init to pick up the optional default state, while farm
 * and web-application items do not. Site and web items get the default operations copied onto them
 * unless they belong to central administration. A central administration site gets the configured
 * security value instead. Every site item gets one UTC instant for its three event timestamps,
 * plus the retention value.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using System;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core.Audit
{
    public class AuditItemFactory : AuditItemFactoryBase, IAuditItemFactory
    {
        public AuditItemFactory(Ellavan.Spa.Services.Interfaces.AuditItemState? defaultItemState, int siteCollectionLogRetention, IDateTimeProvider timeProvider)
            : base(defaultItemState, siteCollectionLogRetention, timeProvider)
        {
        }

        public SnapshotAuditItem Create()
        {
            SnapshotAuditItem result = new SnapshotAuditItem();
            // This overload has no source object, so the id comes from a static method on
            // SnapshotAuditItem.
            result.Id = SnapshotAuditItem.GetCentralAdministrationSnapshotId();

            Init(result);

            return result;
        }

        public FarmAuditItem Create(Farm source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // Unlike the snapshot, site and web overloads, this item is not passed through Init,
            // so DefaultItemState is not applied.
            FarmAuditItem result = new FarmAuditItem()
            {
                Id = source.Id,
                Name = source.DisplayName
            };

            return result;
        }

        public WebAppAuditItem Create(WebApplication source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            WebAppAuditItem result = new WebAppAuditItem()
            {
                Id = source.Id,
                Name = source.DisplayName
            };

            return result;
        }

        public SiteAuditItem Create(Site source, bool isCentralAdministration, bool setOperations)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            SiteAuditItem item = new SiteAuditItem()
            {
                Id = source.Id,
                Name = source.DisplayName,
                Url = source.Url,
            };

            Init(item);

            // Operations are copied only for a site outside central administration when
            // setOperations is true; a central administration site receives the security value and
            // no operations.
            if (!isCentralAdministration)
            {
                if (setOperations)
                {
                    SiteDefaultOperations.CopyOperations(item);
                }
            }
            else
            {
                item.Security = SiteCentralAdministrationSecurity;
            }

            // Reading the clock once gives all three timestamps the same value.
            var now = TimeProvider.UtcNow;
            item.LastSecurityEventTime = now;
            item.LastAuditEventTime = now;
            item.LastViewEventTime = now;
            item.AuditLogTrimmingRetention = this.SiteCollectionLogRetention;

            return item;
        }

        public WebAuditItem Create(WebSiteConfiguration source, bool isCentralAdministration)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            WebAuditItem item = new WebAuditItem()
            {
                Id = source.Id,
                Name = source.DisplayName,
                Url = source.Url,
                ParentWebId = source.ParentWebId,
            };

            Init(item);

            // A central administration web gets no operations and, unlike a site, no security
            // value.
            if (!isCentralAdministration)
            {
                WebDefaultOperations.CopyOperations(item);
            }

            return item;
        }

        private void Init(MonitoredAuditItem x)
        {
            // When no default is configured, the item keeps whatever state it was constructed
            // with.
            if (DefaultItemState != null) x.Status.State = DefaultItemState.Value;
        }
    }    
}
