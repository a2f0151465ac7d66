// Stands in for the enumerations of SharePoint's server object model (Microsoft.SharePoint and its
// Administration, Claims namespaces) that the agent uses, with SharePoint's values.
namespace Microsoft.SharePoint
{
    public enum SPAuditEventType
    {
        CheckOut = 1, CheckIn = 2, View = 3, Delete = 4, Update = 5, ProfileChange = 6, ChildDelete = 7, SchemaChange = 8,
        SecGroupCreate = 10, SecGroupDelete = 11, SecGroupMemberAdd = 12, SecGroupMemberDel = 13, SecRoleDefCreate = 14,
        SecRoleDefDelete = 15, SecRoleDefModify = 16, SecRoleDefBreakInherit = 17, SecRoleBindUpdate = 18,
        SecRoleBindInherit = 19, SecRoleBindBreakInherit = 20, Custom = 100
    }

    public enum SPAuditItemType { Document = 1, ListItem = 3, List = 4, Folder = 5, Web = 6, Site = 7 }

    [System.Flags]
    public enum SPAuditMaskType
    {
        None = 0, CheckOut = 1, CheckIn = 2, View = 4, Delete = 8, Update = 16, ProfileChange = 32, ChildDelete = 64,
        SchemaChange = 128, SecurityChange = 256, Undelete = 512, Workflow = 1024, Copy = 2048, Move = 4096, Search = 8192, All = -1
    }

    [System.Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 4, DeleteListItems = 8, ApproveItems = 16,
        OpenItems = 32, ViewVersions = 64, DeleteVersions = 128, CancelCheckout = 256, ManagePersonalViews = 512,
        ManageLists = 2048, ViewFormPages = 4096, Open = 65536, ViewPages = 131072, ManagePermissions = 33554432,
        ManageWeb = 1073741824, FullMask = 9223372036854775807
    }

    public enum SPEventReceiverSynchronization { Default = 0, Synchronous = 1, Asynchronous = 2 }

    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ListDeleting = 103, ListAdding = 104,
        SiteDeleting = 201, WebDeleting = 202, WebMoving = 203, WebAdding = 204,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004, ItemCheckedOut = 10005,
        ItemUncheckedOut = 10006, ItemAttachmentAdded = 10007, ItemAttachmentDeleted = 10008, ItemFileMoved = 10009,
        ItemFileConverted = 10010, ListDeleted = 10103, ListAdded = 10104,
        SiteDeleted = 10201, WebDeleted = 10202, WebMoved = 10203, WebProvisioned = 10204
    }

    public enum SPFeatureScope { ScopeInvalid = 0, Farm = 1, WebApplication = 2, Site = 3, Web = 4 }

    public enum SPListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103,
        Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109,
        DataSources = 110, WebTemplateCatalog = 111, UserInformation = 112, WebPartCatalog = 113, ListTemplateCatalog = 114,
        XMLForm = 115, MasterPageCatalog = 116, NoCodeWorkflows = 117, WorkflowProcess = 118, WebPageLibrary = 119,
        CustomGrid = 120, SolutionCatalog = 121, NoCodePublic = 122, ThemeCatalog = 123, DataConnectionLibrary = 130,
        WorkflowHistory = 140, GanttTasks = 150, Meetings = 200, Agenda = 201, MeetingUser = 202, Decision = 204,
        MeetingObjective = 207, TextBox = 210, ThingsToBring = 211, HomePageLibrary = 212, Posts = 301, Comments = 302,
        Categories = 303, Facility = 402, Whereabouts = 403, CallTrack = 404, Circulation = 405, Timecard = 420,
        Holidays = 421, IMEDic = 499, ExternalList = 600, IssueTracking = 1100, AdminTasks = 1200, HealthRules = 1220,
        HealthReports = 1221
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online = 0, Disabled = 1, Offline = 2, Unprovisioning = 3, Provisioning = 4, Upgrading = 5, Patching = 6 }

    public enum SPSolutionDeploymentState { NotDeployed = 0, GlobalDeployed = 1, WebApplicationDeployed = 2, GlobalAndWebApplicationDeployed = 3, Deployed = 0x10, DeploymentInProgress = 0x11, RetractionInProgress = 0x12, RetractionFailed = 0x13 }

    public enum SPUrlZone { Default = 0, Intranet = 1, Internet = 2, Custom = 3, Extranet = 4 }

    public enum SPAnonymousPolicy { None = 0, DenyWrite = 1, DenyAll = 2 }

    public enum AdministrationSiteType { None, CentralAdministration, TenantAdministration }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    public enum SPOriginalIssuerType { Unknown, Windows, TrustedProvider, ClaimProvider, Forms, SecurityTokenService }
}

namespace Microsoft.SharePoint.Security
{
    /// <summary>SharePoint's code access permission attribute: nothing is demanded here.</summary>
    public sealed class SharePointPermissionAttribute : System.Security.Permissions.CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(System.Security.Permissions.SecurityAction action) : base(action) { }
        public bool ObjectModel { get; set; }
        public override System.Security.IPermission CreatePermission() { return null; }
    }
}
