// Reads the farm file that stands in for a SharePoint farm's configuration and content databases:
//   <farm id="guid" version="15.0.4569.1000">
//     <feature id="guid" name="" receiver="Type, Assembly"><property name="" value="" /></feature>  (farm feature definitions)
//     <activeFeature id="guid" />                                     (activated farm features)
//     <solution id="guid" name="x.wsp" />
//     <webApplication id="guid" name="" url="http://host:port/">
//       <policy user="DOMAIN\\user" name="" grant="FullMask" deny="EmptyMask" />   (the web application's user policies)
//       <site id="guid" url="http://host:port/sites/a">
//         <user id="1" login="i:0#.w|DOMAIN\user" name="" sid="" />
//         <group id="3" name=""><member login="" /></group>
//         <role id="1073741829" name="Full Control" permissions="FullMask" />
//         <web id="guid" title="" url="/sites/a">               (the first web is the root web)
//           <assignment principal="login or group name" roles="role name,..." />
//           <list id="guid" title="" template="GenericList">
//             <item uniqueId="guid" title="" name="" />
//           </list>
//           <web ... />
// The farm's trace and event log (SPFarm.LogFile) is the farm file's name with ".log" added.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class FarmFile
    {
        private static string A(XElement e, string name, string fallback = null)
        {
            var a = e.Attribute(name);
            return a != null ? a.Value : fallback;
        }

        private static Guid G(XElement e, string name = "id")
        {
            var v = A(e, name);
            return v != null ? new Guid(v) : Guid.NewGuid();
        }

        public static SPFarm Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var farm = new SPFarm { Id = G(root), Name = A(root, "name"), FarmFile = path, LogFile = path + ".log" };
            SPFarm.Local = farm;
            if (A(root, "version") != null)
                farm.BuildVersion = new Version(A(root, "version"));
            foreach (var f in root.Elements("feature"))
            {
                var definition = new SPFeatureDefinition { Id = G(f), Name = A(f, "name"), ReceiverClass = A(f, "receiver"), Farm = farm };
                foreach (var p in f.Elements("property"))
                    definition.DefaultProperties[A(p, "name")] = A(p, "value", string.Empty);
                farm.FeatureDefinitions.Add(definition);
            }
            foreach (var s in root.Elements("solution"))
                farm.Solutions.Add(new SPSolution { Id = G(s), Name = A(s, "name"), Farm = farm });
            foreach (var w in root.Elements("webApplication"))
            {
                var app = new SPWebApplication { Id = G(w), Name = A(w, "name"), Farm = farm };
                app.AlternateUrls.Add(new SPAlternateUrl(new Uri(A(w, "url")), SPUrlZone.Default));
                app.IisSettings[SPUrlZone.Default] = new SPIisSettings();
                foreach (var p in w.Elements("policy"))
                {
                    var role = new SPPolicyRole { Name = A(p, "grant", "EmptyMask"),
                        GrantRightsMask = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), A(p, "grant", "EmptyMask")),
                        DenyRightsMask = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), A(p, "deny", "EmptyMask")) };
                    app.PolicyRoles.Add(role);
                    var policy = new SPPolicy { UserName = A(p, "user"), DisplayName = A(p, "name", A(p, "user")) };
                    policy.PolicyRoleBindings.Add(role);
                    app.Policies.Add(policy);
                }
                farm.ContentService.WebApplications.Add(app);
                foreach (var s in w.Elements("site"))
                    LoadSite(app, s);
            }
            foreach (var f in root.Elements("activeFeature"))
            {
                var definition = farm.FeatureDefinitions.First(d => d.Id == G(f));
                var feature = new SPFeature { DefinitionId = definition.Id, Definition = definition };
                foreach (var p in definition.DefaultProperties)
                    feature.Properties.Add(new SPFeatureProperty(p.Key, p.Value));
                farm.ContentService.Features.Add(feature);
            }
            return farm;
        }

        private static void LoadSite(SPWebApplication app, XElement s)
        {
            var site = new SiteData { Id = G(s), Url = A(s, "url").TrimEnd('/'), WebApplication = app };
            site.Audit = new SPAudit(site, string.Empty, SPAuditItemType.Site, () => site.Id);
            foreach (var u in s.Elements("user"))
                site.Users.Add(new SPUser { ID = int.Parse(A(u, "id")), LoginName = A(u, "login"), Name = A(u, "name", A(u, "login")), Sid = A(u, "sid"), IsDomainGroup = A(u, "domainGroup") == "true" });
            foreach (var g in s.Elements("group"))
            {
                var group = new SPGroup { ID = int.Parse(A(g, "id")), Name = A(g, "name"), LoginName = A(g, "name") };
                group.Members.AddRange(g.Elements("member").Select(m => site.Users.First(u => u.LoginName == A(m, "login"))));
                site.Groups.Add(group);
            }
            foreach (var r in s.Elements("role"))
                site.Roles.Add(new SPRoleDefinition { Id = int.Parse(A(r, "id")), Name = A(r, "name"), BasePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), A(r, "permissions", "EmptyMask")) });
            app.Sites.Data.Add(site);
            var rootWeb = s.Element("web");
            if (rootWeb != null)
                site.RootWeb = LoadWeb(site, null, rootWeb);
        }

        private static SPWeb LoadWeb(SiteData site, SPWeb parent, XElement w)
        {
            var web = new SPWeb { ID = G(w), Title = A(w, "title"), ServerRelativeUrl = A(w, "url", new Uri(site.Url).AbsolutePath) };
            web.SiteData = site;
            web.ParentWeb = parent;
            SPFarm.Attach(web, parent, site);
            LoadAssignments(site, web, w);
            if (parent != null)
                parent.Webs.Items.Add(web);
            foreach (var l in w.Elements("list"))
            {
                var list = new SPList { ID = G(l), Title = A(l, "title"), BaseTemplate = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), A(l, "template", "GenericList")) };
                SPFarm.Attach(list, web);
                LoadAssignments(site, list, l);
                web.Lists.Items.Add(list);
                foreach (var i in l.Elements("item"))
                {
                    var item = list.AddItem();
                    item.IsNew = false;
                    item.ID = list.NextId++;
                    item.UniqueId = G(i, "uniqueId");
                    item.Title = A(i, "title");
                    if (A(i, "name") != null)
                        item.Name = A(i, "name");
                    item.IsFolder = A(i, "folder") == "true";
                    LoadAssignments(site, item, i);
                    list.AllItems.Add(item);
                }
            }
            foreach (var child in w.Elements("web"))
                LoadWeb(site, web, child);
            return web;
        }

        private static void LoadAssignments(SiteData site, SPSecurableObject target, XElement e)
        {
            foreach (var a in e.Elements("assignment"))
            {
                target.HasUniqueRoleAssignments = true;
                var name = A(a, "principal");
                var principal = (SPPrincipal)site.Users.FirstOrDefault(u => u.LoginName == name) ?? site.Groups.First(g => g.Name == name);
                var assignment = new SPRoleAssignment { Member = principal };
                assignment.RoleDefinitionBindings.AddRange(A(a, "roles", string.Empty).Split(',').Where(r => r.Length > 0).Select(r => site.Roles.First(d => d.Name == r.Trim())));
                target.RoleAssignments.Add(assignment);
            }
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public partial class SPFarm
    {
        /// <summary>Joins a web to its site collection, with its audit settings.</summary>
        internal static void Attach(SPWeb web, SPWeb parent, SiteData site = null)
        {
            web.SiteData = site ?? parent.SiteData;
            web.ParentWeb = parent;
            var data = web.SiteData;
            web.Audit = new SPAudit(data, web.ServerRelativeUrl.TrimStart('/'), SPAuditItemType.Web, () => web.ID);
        }

        /// <summary>Joins a list to its web: its root folder and audit settings.</summary>
        internal static void Attach(SPList list, SPWeb web)
        {
            list.ParentWeb = web;
            var url = web.ServerRelativeUrl.TrimEnd('/') + (list.BaseTemplate == SPListTemplateType.DocumentLibrary ? "/" : "/Lists/") + list.Title.Replace(" ", string.Empty);
            list.RootFolder = new SPFolder(list, url, null);
            list.Audit = new SPAudit(web.SiteData, url.TrimStart('/'), SPAuditItemType.List, () => list.ID);
        }
    }
}
