// Stands in for SharePoint's site collections, webs, lists, folders and items (Microsoft.SharePoint),
// kept in memory by the farm (SPFarm). Adding, changing and deleting through them raises the event
// receivers registered on them (Receivers.cs) and writes the audit entries their audit flags ask for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal class SiteData
    {
        public Guid Id = Guid.NewGuid();
        public string Url;
        public SPWebApplication WebApplication;
        public SPWeb RootWeb;
        public SPAudit Audit;
        public bool ReadOnly, WriteLocked, ReadLocked;
        public int AuditLogTrimmingRetention;
        public bool TrimAuditLog;
        public List<SPUser> Users = new List<SPUser>();
        public List<SPGroup> Groups = new List<SPGroup>();
        public List<SPRoleDefinition> Roles = new List<SPRoleDefinition>();
        public SPEventReceiverDefinitionCollection EventReceivers = new SPEventReceiverDefinitionCollection();
        public SPFeatureCollection Features = new SPFeatureCollection();
        public List<SPAuditEntry> AuditLog = new List<SPAuditEntry>();
    }

    public class SPSite : IDisposable
    {
        internal readonly SiteData Data;

        internal SPSite(SiteData data)
        {
            Data = data;
        }

        public SPSite(Guid id)
            : this(Find(s => s.Id == id, id.ToString()))
        {
        }

        public SPSite(Guid id, SPUrlZone zone)
            : this(id)
        {
        }

        public SPSite(string requestUrl)
            : this(Find(s => requestUrl.TrimEnd('/').StartsWith(s.Url, StringComparison.OrdinalIgnoreCase), requestUrl, true))
        {
        }

        private static SiteData Find(Func<SiteData, bool> match, string what, bool longest = false)
        {
            var sites = SPFarm.Local.AllSites.Where(match);
            var site = longest ? sites.OrderByDescending(s => s.Url.Length).FirstOrDefault() : sites.FirstOrDefault();
            if (site == null)
                throw new System.IO.FileNotFoundException("The site " + what + " could not be found in the Web application.");
            return site;
        }

        public Guid ID { get { return Data.Id; } }
        public string Url { get { return Data.Url; } }
        public string ServerRelativeUrl { get { var p = new Uri(Data.Url).AbsolutePath; return p; } }
        public SPWeb RootWeb { get { return Data.RootWeb; } }
        public SPWebApplication WebApplication { get { return Data.WebApplication; } }
        public SPAudit Audit { get { return Data.Audit; } }
        public bool ReadOnly { get { return Data.ReadOnly; } set { Data.ReadOnly = value; } }
        public bool WriteLocked { get { return Data.WriteLocked; } set { Data.WriteLocked = value; } }
        public bool ReadLocked { get { return Data.ReadLocked; } set { Data.ReadLocked = value; } }
        public int AuditLogTrimmingRetention { get { return Data.AuditLogTrimmingRetention; } set { Data.AuditLogTrimmingRetention = value; } }
        public bool TrimAuditLog { get { return Data.TrimAuditLog; } set { Data.TrimAuditLog = value; } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return Data.EventReceivers; } }
        public SPFeatureCollection Features { get { return Data.Features; } }
        public SPContentDatabase ContentDatabase { get { return Data.WebApplication.ContentDatabases.FirstOrDefault() ?? new SPContentDatabase(); } }
        public SPQuota Quota { get; } = new SPQuota();
        public UsageInfo Usage { get { return new UsageInfo(); } }
        public AdministrationSiteType AdministrationSiteType { get { return Data.WebApplication.IsAdministrationWebApplication ? AdministrationSiteType.CentralAdministration : AdministrationSiteType.None; } }

        public SPWebCollection AllWebs { get { var all = new SPWebCollection(null); all.Items.AddRange(Walk(Data.RootWeb)); return all; } }

        public IEnumerable<SPWebTemplate> GetWebTemplates(uint lcid)
        {
            return Walk(Data.RootWeb).Select(w => w.WebTemplate + "#" + w.Configuration).Distinct().Select(n => new SPWebTemplate { Name = n, Title = n });
        }

        public IEnumerable<SPWebTemplate> GetCustomWebTemplates(uint lcid)
        {
            return Enumerable.Empty<SPWebTemplate>();
        }

        private static IEnumerable<SPWeb> Walk(SPWeb web)
        {
            yield return web;
            foreach (var child in web.Webs.SelectMany(Walk))
                yield return child;
        }

        public SPWeb OpenWeb()
        {
            return Data.RootWeb;
        }

        public SPWeb OpenWeb(Guid id)
        {
            var web = Walk(Data.RootWeb).FirstOrDefault(w => w.ID == id);
            if (web == null)
                throw new System.IO.FileNotFoundException("There is no Web with the id " + id + ".");
            return web;
        }

        public SPWeb OpenWeb(string serverRelativeUrl)
        {
            return Walk(Data.RootWeb).First(w => w.ServerRelativeUrl.TrimEnd('/') == serverRelativeUrl.TrimEnd('/'));
        }

        public void Dispose()
        {
        }

        public struct UsageInfo
        {
            public long Storage { get { return 0; } }
        }
    }

    public class SPQuota
    {
        public ushort QuotaID { get; set; }
        public double UserCodeMaximumLevel { get; set; }
        public double UserCodeWarningLevel { get; set; }
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
    }

    public class SPSecurableObject
    {
        public bool HasUniqueRoleAssignments { get; set; }
        public SPRoleAssignmentCollection RoleAssignments { get; } = new SPRoleAssignmentCollection();
        public SPBasePermissions AnonymousPermMask64 { get; set; }
    }

    public class SPWeb : SPSecurableObject, IDisposable
    {
        public enum WebAnonymousState { Disabled = 0, Enabled = 1, On = 2 }

        internal SiteData SiteData;

        public SPWeb()
        {
            Webs = new SPWebCollection(this);
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public string Url { get { return new Uri(new Uri(SiteData.Url).GetLeftPart(UriPartial.Authority) + ServerRelativeUrl).AbsoluteUri.TrimEnd('/'); } }
        public string ServerRelativeUrl { get; set; }
        public SPWeb ParentWeb { get; internal set; }
        public Guid ParentWebId { get { return ParentWeb != null ? ParentWeb.ID : Guid.Empty; } }
        public bool IsRootWeb { get { return ParentWeb == null; } }
        public SPSite Site { get { return new SPSite(SiteData); } }
        public SPWebCollection Webs { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPAudit Audit { get; internal set; }
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();
        public string WebTemplate { get; set; } = "STS";
        public int WebTemplateId { get; set; } = 1;
        public short Configuration { get; set; }
        public WebAnonymousState AnonymousState { get; set; }
        public SPRegionalSettings RegionalSettings { get; } = new SPRegionalSettings();
        public List<SPListTemplate> ListTemplates { get; } = new List<SPListTemplate>();
        public List<SPDocTemplate> DocTemplates { get; } = new List<SPDocTemplate>();
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(SiteData.Groups); } }
        public SPUserCollection SiteUsers { get { return new SPUserCollection(SiteData.Users); } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(SiteData.Roles); } }
        public SPUser CurrentUser { get; set; }
        public SPUserCollection SiteAdministrators { get { return new SPUserCollection(SiteData.Users.Where(u => u.IsSiteAdmin).ToList()); } }

        /// <summary>The hidden list of the site collection's users (an item per user, its Name the login).</summary>
        public SPList SiteUserInfoList
        {
            get
            {
                var list = new SPList { Title = "User Information List", BaseTemplate = SPListTemplateType.UserInformation, Hidden = true };
                SPFarm.Attach(list, SiteData.RootWeb);
                foreach (var user in SiteData.Users)
                {
                    var item = new SPListItem { ParentList = list, ID = user.ID, ParentFolderUrl = list.RootFolder.ServerRelativeUrl };
                    item.Title = user.Name;
                    item["Name"] = user.LoginName;
                    list.AllItems.Add(item);
                }
                return list;
            }
        }

        public SPList GetList(string serverRelativeUrl)
        {
            var list = AllLists().FirstOrDefault(l => string.Equals(l.RootFolder.ServerRelativeUrl.TrimEnd('/'), serverRelativeUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new System.IO.FileNotFoundException("List " + serverRelativeUrl + " not found.");
            return list;
        }

        public SPListItem GetListItem(string serverRelativeUrl)
        {
            return AllLists().SelectMany(l => l.AllItems).First(i => string.Equals("/" + i.Url.TrimStart('/'), "/" + serverRelativeUrl.TrimStart('/'), StringComparison.OrdinalIgnoreCase)
                || string.Equals(i.ServerRelativeUrl, serverRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<SPList> AllLists()
        {
            return Lists;
        }

        public void Dispose()
        {
        }
    }

    public class SPRegionalSettings
    {
        public List<SPLanguage> InstalledLanguages { get; } = new List<SPLanguage> { new SPLanguage { LCID = 1033 } };
    }

    public class SPLanguage
    {
        public int LCID { get; set; }
    }

    public class SPListTemplate
    {
        public string Name { get; set; }
        public SPListTemplateType Type { get; set; }
    }

    public class SPDocTemplate
    {
        public string Name { get; set; }
        public int Type { get; set; }
    }

    public class SPWebTemplate
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }

    public class SPWebInfo
    {
        public Guid Id { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string Title { get; set; }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        public List<SPWebInfo> WebsInfo { get { return Items.Select(w => new SPWebInfo { Id = w.ID, ServerRelativeUrl = w.ServerRelativeUrl, Title = w.Title }).ToList(); } }

        private readonly SPWeb parent;
        internal readonly List<SPWeb> Items = new List<SPWeb>();

        internal SPWebCollection(SPWeb parent)
        {
            this.parent = parent;
        }

        public int Count { get { return Items.Count; } }
        public SPWeb this[Guid id] { get { return Items.First(w => w.ID == id); } }
        public SPWeb this[string name] { get { return Items.First(w => w.ServerRelativeUrl.TrimEnd('/').EndsWith("/" + name, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>Makes a subweb, raising WebAdding before and WebProvisioned after.</summary>
        public SPWeb Add(string name, string title)
        {
            var web = new SPWeb { Title = title, ServerRelativeUrl = parent.ServerRelativeUrl.TrimEnd('/') + "/" + name };
            SPFarm.Attach(web, parent);
            SPEvents.RaiseWeb(parent, SPEventReceiverType.WebAdding, web);
            Items.Add(web);
            SPEvents.RaiseWeb(web, SPEventReceiverType.WebProvisioned, web);
            return web;
        }

        public void Delete(string name)
        {
            var web = this[name];
            SPEvents.RaiseWeb(web, SPEventReceiverType.WebDeleting, web);
            Items.Remove(web);
            SPEvents.RaiseWeb(web, SPEventReceiverType.WebDeleted, web);
        }

        public IEnumerator<SPWeb> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;
        internal readonly List<SPList> Items = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public int Count { get { return Items.Count; } }
        public bool IncludeRootFolder { get; set; }
        public SPList this[Guid id] { get { return GetList(id, false); } }

        public SPList TryGetList(string title)
        {
            return Items.FirstOrDefault(l => l.Title == title);
        }
        public SPList this[string title] { get { return Items.First(l => l.Title == title); } }

        public SPList GetList(Guid id, bool fetchMetadata)
        {
            var list = Items.FirstOrDefault(l => l.ID == id);
            if (list == null)
                throw new SPException("List does not exist.");
            return list;
        }

        /// <summary>Makes a list, raising ListAdded on the web's receivers.</summary>
        public Guid Add(string title, string description, SPListTemplateType template)
        {
            var list = new SPList { Title = title, BaseTemplate = template };
            SPFarm.Attach(list, web);
            Items.Add(list);
            SPEvents.RaiseList(list, SPEventReceiverType.ListAdded);
            return list.ID;
        }

        public void Delete(Guid id)
        {
            var list = GetList(id, false);
            SPEvents.RaiseList(list, SPEventReceiverType.ListDeleting);
            Items.Remove(list);
            SPEvents.RaiseList(list, SPEventReceiverType.ListDeleted);
        }

        public IEnumerator<SPList> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPList : SPSecurableObject
    {
        internal readonly List<SPListItem> AllItems = new List<SPListItem>();
        internal int NextId = 1;
        internal readonly Hashtable RootFolderProperties = new Hashtable();

        public Guid ID { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; set; } = SPListTemplateType.GenericList;
        public SPWeb ParentWeb { get; internal set; }
        public SPFolder RootFolder { get; internal set; }
        public bool Hidden { get; set; }
        public string ImageUrl { get; set; } = "/_layouts/images/itgen.gif";
        public bool IsThrottled { get { return ItemCount > ParentWeb.SiteData.WebApplication.MaxItemsPerThrottledOperation; } }
        public int ItemCount { get { return AllItems.Count; } }
        public string DefaultViewUrl { get { return RootFolder.ServerRelativeUrl + "/AllItems.aspx"; } }
        public SPAudit Audit { get; internal set; }
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();
        public SPListItemCollection Items { get { return new SPListItemCollection(this, AllItems.Where(i => !i.IsFolder)); } }
        public SPListItemCollection Folders { get { return new SPListItemCollection(this, AllItems.Where(i => i.IsFolder)); } }

        public SPListItem GetItemById(int id)
        {
            var item = AllItems.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist.");
            return item;
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            var item = AllItems.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null)
                throw new ArgumentException("Item does not exist.");
            return item;
        }

        /// <summary>The items in the query's folder (the root folder by default, all folders with
        /// Scope='Recursive' or 'RecursiveAll'), a page of RowLimit from its position on.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> items = AllItems;
            var recursive = query.ViewAttributes != null && query.ViewAttributes.Contains("Recursive");
            if (!recursive)
            {
                var folder = query.Folder ?? RootFolder;
                items = items.Where(i => i.ParentFolderUrl == folder.ServerRelativeUrl);
            }
            var start = query.ListItemCollectionPosition != null ? int.Parse(query.ListItemCollectionPosition.PagingInfo.Split('=').Last()) : 0;
            items = items.OrderBy(i => i.ID).Where(i => i.ID > start);
            var all = items.ToList();
            var page = query.RowLimit > 0 ? all.Take((int)query.RowLimit).ToList() : all;
            var result = new SPListItemCollection(this, page);
            if (page.Count < all.Count)
                result.ListItemCollectionPosition = new SPListItemCollectionPosition("Paged=TRUE&p_ID=" + page.Last().ID);
            return result;
        }

        public SPListItem AddItem()
        {
            return new SPListItem { ParentList = this, IsNew = true, ParentFolderUrl = RootFolder.ServerRelativeUrl };
        }
    }

    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo)
        {
            PagingInfo = pagingInfo;
        }

        public string PagingInfo { get; private set; }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; internal set; }

        /// <summary>A new item of the list; Update stores it and raises ItemAdded.</summary>
        public SPListItem Add()
        {
            return list.AddItem();
        }

        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public SPFolder Folder { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public class SPListItem : SPSecurableObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal bool IsNew;
        internal bool IsFolder;
        internal string ParentFolderUrl;

        public int ID { get; set; }
        public Guid UniqueId { get; set; } = Guid.NewGuid();
        public string Name { get { return this["FileLeafRef"] as string ?? Title; } set { this["FileLeafRef"] = value; } }
        public string Title { get { return this["Title"] as string; } set { this["Title"] = value; } }
        public string DisplayName { get { return Title ?? Name; } }
        public SPList ParentList { get; internal set; }
        public string Url { get { return (ParentFolderUrl + "/" + (IsDocument || IsFolder ? Name : ID + "_.000")).TrimStart('/'); } }
        internal string ServerRelativeUrl { get { return "/" + Url; } }
        public SPAudit Audit { get { return ParentList.Audit; } }
        public SPFile File { get { return IsDocument ? new SPFile(this) : null; } }
        public SPFolder Folder { get { return IsFolder ? new SPFolder(ParentList, ServerRelativeUrl, this) : null; } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(values.Keys); } }
        public string Xml { get { return "<z:row " + string.Join(" ", values.Select(v => "ows_" + v.Key + "='" + System.Security.SecurityElement.Escape(Convert.ToString(v.Value)) + "'")) + " />"; } }
        internal bool IsDocument { get { return ParentList.BaseTemplate == SPListTemplateType.DocumentLibrary || ParentList.BaseTemplate == SPListTemplateType.PictureLibrary; } }

        public object this[string field]
        {
            get { object value; return values.TryGetValue(field, out value) ? value : null; }
            set { values[field] = value; }
        }

        /// <summary>Stores the item: a new one raises ItemAdding/ItemAdded, a stored one ItemUpdating/ItemUpdated.</summary>
        public void Update()
        {
            if (IsNew)
            {
                SPEvents.RaiseItem(this, SPEventReceiverType.ItemAdding);
                ID = ParentList.NextId++;
                IsNew = false;
                ParentList.AllItems.Add(this);
                SPEvents.RaiseItem(this, SPEventReceiverType.ItemAdded);
            }
            else
            {
                SPEvents.RaiseItem(this, SPEventReceiverType.ItemUpdating);
                SPEvents.RaiseItem(this, SPEventReceiverType.ItemUpdated);
            }
        }

        public void Delete()
        {
            SPEvents.RaiseItem(this, SPEventReceiverType.ItemDeleting);
            ParentList.AllItems.Remove(this);
            SPEvents.RaiseItem(this, SPEventReceiverType.ItemDeleted);
        }
    }

    public class SPFieldCollection : List<string>
    {
        internal SPFieldCollection(IEnumerable<string> names) : base(names) { }

        public bool ContainsField(string name)
        {
            return this.Any(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPFile
    {
        private readonly SPListItem item;

        internal SPFile(SPListItem item)
        {
            this.item = item;
        }

        public string Name { get { return item.Name; } }
        public string Url { get { return item.Url; } }
        public SPListItem Item { get { return item; } }
        public SPFolder ParentFolder { get { return new SPFolder(item.ParentList, item.ParentFolderUrl, null); } }
    }

    public class SPFolder
    {
        private readonly SPList list;
        private readonly SPListItem item;

        internal SPFolder(SPList list, string serverRelativeUrl, SPListItem item)
        {
            this.list = list;
            this.item = item;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return ServerRelativeUrl.TrimStart('/'); } }
        public string Name { get { return ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); } }
        public Guid UniqueId { get { return item != null ? item.UniqueId : list.ID; } }
        public SPListItem Item { get { return item; } }
        public Guid ParentListId { get { return list.ID; } }
        public Hashtable Properties { get { return list.RootFolderProperties; } }

        public SPFolder ParentFolder
        {
            get
            {
                if (item == null)
                    return null;
                var parent = list.AllItems.FirstOrDefault(i => i.IsFolder && i.ServerRelativeUrl == item.ParentFolderUrl);
                return parent != null ? parent.Folder : list.RootFolder;
            }
        }
    }
}
