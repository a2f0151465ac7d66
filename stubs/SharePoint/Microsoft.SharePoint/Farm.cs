// Stands in for SharePoint's farm, services and web applications (Microsoft.SharePoint.Administration).
// The farm is read from a farm file (SPFarm.Open): an XML file of web applications with their zones,
// site collections, webs, lists, folders, items, users, groups, roles and assignments, solutions, farm
// features and properties (format in FarmFile.cs). Everything lives in memory in this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public virtual string DisplayName { get { return Name; } }
        public Hashtable Properties { get; } = new Hashtable();
        public SPFarm Farm { get; internal set; }
        public SPObjectStatus Status { get; set; } = SPObjectStatus.Disabled;

        public virtual void Update()
        {
        }

        public virtual void Delete()
        {
        }
    }

    public class SPService : SPPersistedObject
    {
        public SPService()
        {
        }

        public SPService(string name, SPFarm farm)
        {
            Name = name;
            Farm = farm;
            if (GetType().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true).FirstOrDefault()
                is System.Runtime.InteropServices.GuidAttribute guid)
            {
                Id = new Guid(guid.Value);
            }
        }

        /// <summary>Stores the service in its farm (SharePoint persists it in the configuration database).</summary>
        public override void Update()
        {
            var farm = Farm ?? SPFarm.Local;
            if (!farm.Services.Contains(this))
            {
                farm.Services.RemoveAll(s => s.GetType() == GetType() && s.Id == Id);
                farm.Services.Add(this);
            }
        }

        public virtual void Provision()
        {
            Status = SPObjectStatus.Online;
        }

        public override void Delete()
        {
            (Farm ?? SPFarm.Local).Services.Remove(this);
            Status = SPObjectStatus.Disabled;
        }
    }

    public class SPWindowsService : SPService
    {
        public string TypeName { get; set; }
        public SPProcessAccount ProcessIdentity { get; set; }
    }

    public class SPDatabaseService : SPService
    {
    }

    public class SPIisWebService : SPService
    {
        public List<SPIisWebServiceApplication> Applications { get; } = new List<SPIisWebServiceApplication>();
    }

    public class SPIisWebServiceApplication : SPPersistedObject
    {
        public SPApplicationPool ApplicationPool { get; set; }
    }

    public class SPApplicationPool : SPPersistedObject
    {
        public SPProcessAccount ProcessAccount { get; set; } = new SPProcessAccount();
        public bool IsCredentialUpdateEnabled { get; set; }
        public bool IsCredentialDeploymentEnabled { get; set; }
        public SPManagedAccount ManagedAccount { get; set; }
        public string Username { get { return ManagedAccount != null ? ManagedAccount.Username : null; } }
    }

    public class SPManagedAccount : SPPersistedObject
    {
        public string Username { get; set; }
        public SecurityIdentifier Sid { get; set; }
    }

    public class SPFarmManagedAccountCollection : List<SPManagedAccount>
    {
        public SPFarmManagedAccountCollection(SPFarm farm)
        {
            AddRange(farm.ManagedAccounts);
        }
    }

    public class SPProcessAccount
    {
        public string Username { get; set; } = "EXAMPLE\\spfarm";
        public SecurityIdentifier SecurityIdentifier { get; set; } = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
        public SecurityIdentifier CurrentSecurityIdentifier { get { return SecurityIdentifier; } }
        public bool IsCredentialUpdateEnabled { get; set; }
        public bool IsCredentialDeploymentEnabled { get; set; }

        public string LookupName()
        {
            return Username;
        }
    }

    public class SPServiceInstance : SPPersistedObject
    {
        public string TypeName { get; set; }
    }

    public class SPServer : SPPersistedObject
    {
        public string Address { get; set; }
        public List<SPServiceInstance> ServiceInstances { get; } = new List<SPServiceInstance>();
    }

    public class SPGlobalAdmin : IDisposable
    {
        public string ConfigDatabaseServer { get { return SPFarm.Local.ConfigDatabaseServer; } }
        public string ConfigDatabaseName { get { return SPFarm.Local.ConfigDatabaseName; } }
        public void Dispose() { }
    }

    public class SPSolution : SPPersistedObject
    {
        public Guid SolutionId { get { return Id; } }
        public SPSolutionDeploymentState DeploymentState { get; set; } = SPSolutionDeploymentState.Deployed;
        public DateTime LastOperationEndTime { get; set; }
    }

    public class SPSolutionCollection : List<SPSolution>
    {
        public SPSolution this[Guid id] { get { return this.FirstOrDefault(s => s.Id == id); } }
        public SPSolution this[string name] { get { return this.FirstOrDefault(s => s.Name == name); } }
    }

    public class SPFeatureDefinition : SPPersistedObject
    {
        public string Title { get; set; }
        public bool Hidden { get; set; }
        public SPFeatureScope Scope { get; set; } = SPFeatureScope.Farm;
        public string ReceiverClass { get; set; }
        public Dictionary<string, string> DefaultProperties { get; } = new Dictionary<string, string>();

        internal SPFeatureReceiver CreateReceiver()
        {
            return string.IsNullOrEmpty(ReceiverClass) ? null : (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(ReceiverClass, true), true);
        }

        public string GetTitle(System.Globalization.CultureInfo culture)
        {
            return Title ?? Name;
        }
    }

    public class SPContentDatabase : SPPersistedObject
    {
        public string DatabaseConnectionString { get; set; }
    }

    public class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone)
        {
            Uri = uri;
            UrlZone = zone;
        }

        public Uri Uri { get; private set; }
        public SPUrlZone UrlZone { get; private set; }
        public string IncomingUrl { get { return Uri.AbsoluteUri; } }
    }

    public class SPIisSettings
    {
        public bool AllowAnonymous { get; set; }
    }

    public class SPPolicyRole : SPPersistedObject
    {
        public SPBasePermissions GrantRightsMask { get; set; }
        public SPBasePermissions DenyRightsMask { get; set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsSiteAuditor { get; set; }
    }

    public class SPPolicy
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public bool IsSystemUser { get; set; }
        public List<SPPolicyRole> PolicyRoleBindings { get; } = new List<SPPolicyRole>();
    }

    public class SPPolicyCollection : List<SPPolicy>
    {
        public SPAnonymousPolicy AnonymousPolicy { get; set; }
    }

    public class SPQuotaTemplate
    {
        public ushort QuotaID { get; set; }
        public string Name { get; set; }
        public long StorageMaximumLevel { get; set; }
    }

    public class SPQuotaTemplateCollection : List<SPQuotaTemplate>
    {
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        internal readonly List<SiteData> Data = new List<SiteData>();
        private readonly SPWebApplication application;

        internal SPSiteCollection(SPWebApplication application)
        {
            this.application = application;
        }

        public int Count { get { return Data.Count; } }

        public SPSite this[int index] { get { return new SPSite(Data[index]); } }

        public SPSite this[Guid id] { get { return new SPSite(Data.First(d => d.Id == id)); } }

        public string[] Names { get { return Data.Select(d => new Uri(d.Url).AbsolutePath.TrimStart('/')).ToArray(); } }

        public IEnumerator<SPSite> GetEnumerator()
        {
            return Data.ToList().Select(d => new SPSite(d)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPWebApplication : SPPersistedObject
    {
        public SPWebApplication()
        {
            Sites = new SPSiteCollection(this);
        }

        public SPSiteCollection Sites { get; private set; }
        public List<SPAlternateUrl> AlternateUrls { get; } = new List<SPAlternateUrl>();
        public SPPolicyCollection Policies { get; } = new SPPolicyCollection();
        public List<SPPolicyRole> PolicyRoles { get; } = new List<SPPolicyRole>();
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; } = new Dictionary<SPUrlZone, SPIisSettings>();
        public SPBasePermissions RightsMask { get; set; } = SPBasePermissions.FullMask;
        public List<SPContentDatabase> ContentDatabases { get; } = new List<SPContentDatabase>();
        public List<string> BlockedFileExtensions { get; } = new List<string>();
        public uint MaxItemsPerThrottledOperation { get; set; } = 5000;
        public SPApplicationPool ApplicationPool { get; set; } = new SPApplicationPool();
        public virtual bool IsAdministrationWebApplication { get { return false; } }
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();

        public SPPolicyCollection ZonePolicies(SPUrlZone zone)
        {
            return Policies;
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            var url = AlternateUrls.FirstOrDefault(u => u.UrlZone == zone) ?? AlternateUrls.FirstOrDefault();
            return url != null ? url.Uri : null;
        }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            return SPFarm.Local.AllWebApplications.FirstOrDefault(a => a.AlternateUrls.Any(u =>
                string.Equals(u.Uri.GetLeftPart(UriPartial.Authority), requestUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.AdministrationApplication; }
        }

        public override bool IsAdministrationWebApplication { get { return true; } }
    }

    public class SPWebService : SPService
    {
        public SPWebApplicationCollection WebApplications { get; } = new SPWebApplicationCollection();
        public List<SPApplicationPool> ApplicationPools { get; } = new List<SPApplicationPool>();
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();
        public SPQuotaTemplateCollection QuotaTemplates { get; } = new SPQuotaTemplateCollection();

        public static SPWebService ContentService { get { return SPFarm.Local.ContentService; } }

        public static SPWebService AdministrationService { get { return SPFarm.Local.AdministrationService; } }

        /// <summary>The activated farm features of the given definition.</summary>
        public SPFeatureQueryResultCollection QueryFeatures(Guid featureId)
        {
            return new SPFeatureQueryResultCollection(Features.Where(f => f.DefinitionId == featureId));
        }
    }

    public partial class SPFarm : SPPersistedObject
    {
        private static SPFarm local;

        public static SPFarm Local
        {
            get { return local; }
            set { local = value; }
        }

        /// <summary>Reads a farm file and makes it the local farm.</summary>
        public static SPFarm Open(string farmFile)
        {
            local = Microsoft.SharePoint.FarmFile.Load(farmFile);
            return local;
        }

        public SPFarm()
        {
            Farm = this;
            ContentService = new SPWebService { Name = "", Farm = this };
            AdministrationService = new SPWebService { Name = "WSS_Administration", Farm = this };
            AdministrationApplication = new SPAdministrationWebApplication { Name = "SharePoint Central Administration v4", Farm = this };
            AdministrationService.WebApplications.Add(AdministrationApplication);
            Services.Add(ContentService);
            Services.Add(AdministrationService);
        }

        /// <summary>The file the trace and event lines of the diagnostics services go to.</summary>
        public string LogFile { get; set; }

        public string FarmFile { get; set; }
        public Version BuildVersion { get; set; } = new Version(15, 0, 4569, 1000);
        public List<SPService> Services { get; } = new List<SPService>();
        public List<SPServer> Servers { get; } = new List<SPServer>();
        public SPSolutionCollection Solutions { get; } = new SPSolutionCollection();
        public List<SPFeatureDefinition> FeatureDefinitions { get; } = new List<SPFeatureDefinition>();
        public List<SPManagedAccount> ManagedAccounts { get; } = new List<SPManagedAccount>();
        public SPProcessAccount DefaultServiceAccount { get; set; } = new SPProcessAccount();
        public string ConfigDatabaseServer { get; set; }
        public string ConfigDatabaseName { get; set; }
        public SPWebService ContentService { get; private set; }
        public SPWebService AdministrationService { get; private set; }
        public SPAdministrationWebApplication AdministrationApplication { get; private set; }
        public List<SPBlockedSolutionEntry> BlockedSolutions { get; } = new List<SPBlockedSolutionEntry>();

        internal IEnumerable<SPWebApplication> AllWebApplications
        {
            get { return ContentService.WebApplications.Concat(AdministrationService.WebApplications); }
        }

        public object GetObject(Guid id)
        {
            return (object)AllWebApplications.FirstOrDefault(a => a.Id == id)
                ?? (object)Services.FirstOrDefault(s => s.Id == id)
                ?? Servers.FirstOrDefault(s => s.Id == id);
        }

        public override string DisplayName { get { return Name ?? Id.ToString(); } }

        internal IEnumerable<SiteData> AllSites
        {
            get { return AllWebApplications.SelectMany(a => a.Sites.Data); }
        }
    }

    public class SPBlockedSolutionEntry
    {
        public string FileName { get; set; }
        public string Message { get; set; }
        public string Signature { get; set; }
    }
}
