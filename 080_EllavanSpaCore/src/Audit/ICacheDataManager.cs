/*
 * Declares access to persistent per-site collections of roles (keyed by long) and groups (keyed by
 * string), the names of those collections, and a view event cache manager.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit
{
    public interface ICacheDataManager
    {
        IPersistentKeyedValueCollection<SiteKey, long, SharePointRole> GetRoles();
        string GetRolesCollectionName();

        IPersistentKeyedValueCollection<SiteKey, string, SharePointGroup> GetGroups();
        string GetGroupsCollectionName();

        IEventCacheManager<ViewEvent, CustomSharePointEvent> GetViewEventCacheManager();
    }
}
