namespace Ellavan.Spa.Common.Data.Snapshot
{
    /// <summary>
    /// A property's display name with its stored name.
    /// </summary>
    public class ObjectItemProperty
    {
        public ObjectItemProperty(string displayName, string name)
        {
            DisplayName = displayName;
            Name = name;
        }

        public string DisplayName { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The properties the snapshot changes of every object kind share.
    /// </summary>
    public static class CommonItems
    {
        public static readonly ObjectItemProperty Address = new ObjectItemProperty("Address", "Address");
        public static readonly ObjectItemProperty CentralAdministration = new ObjectItemProperty("Central Administration", "CentralAdministration");
        public static readonly ObjectItemProperty ContentDatabase = new ObjectItemProperty("Content Database", "ContentDatabase");
        public static readonly ObjectItemProperty ContentDatabaseServer = new ObjectItemProperty("Content Database Server", "ContentDatabaseServer");
        public static readonly ObjectItemProperty DenyPermissions = new ObjectItemProperty("Deny Permissions", "DenyPermissions");
        public static readonly ObjectItemProperty DisplayName = new ObjectItemProperty("Display Name", "DisplayName");
        public static readonly ObjectItemProperty GrantPermissions = new ObjectItemProperty("Grant Permissions", "GrantPermissions");
        public static readonly ObjectItemProperty LockForDeletion = new ObjectItemProperty("Lock For Deletion", "LockForDeletion");
        public static readonly ObjectItemProperty LockStatus = new ObjectItemProperty("Lock Status", "LockStatus");
        public static readonly ObjectItemProperty LockStatusTooltip = new ObjectItemProperty("Lock Status Tooltip", "LockStatusTooltip");
        public static readonly ObjectItemProperty Name = new ObjectItemProperty("Name", "Name");
        public static readonly ObjectItemProperty NoAccess = new ObjectItemProperty("No Access", "NoAccess");
        public static readonly ObjectItemProperty NotLocked = new ObjectItemProperty("Not Locked", "NotLocked");
        public static readonly ObjectItemProperty Permission = new ObjectItemProperty("Permission", "Permission");
        public static readonly ObjectItemProperty PermissionInheritance = new ObjectItemProperty("Permission Inheritance", "PermissionInheritance");
        public static readonly ObjectItemProperty QuotaTemplate = new ObjectItemProperty("Quota Template", "QuotaTemplate");
        public static readonly ObjectItemProperty QuotaTemplateTooltip = new ObjectItemProperty("Quota Template Tooltip", "QuotaTemplateTooltip");
        public static readonly ObjectItemProperty ReadOnly = new ObjectItemProperty("Read Only", "ReadOnly");
        public static readonly ObjectItemProperty SiteCollection = new ObjectItemProperty("Site Collection", "SiteCollection");
        public static readonly ObjectItemProperty SolutionState = new ObjectItemProperty("Solution State", "SolutionState");
        public static readonly ObjectItemProperty Status = new ObjectItemProperty("Status", "Status");
        public static readonly ObjectItemProperty Template = new ObjectItemProperty("Template", "Template");
        public static readonly ObjectItemProperty Url = new ObjectItemProperty("URL", "Url");
        public static readonly ObjectItemProperty Users = new ObjectItemProperty("Users", "Users");
        public static readonly ObjectItemProperty WebAppSiteRoles = new ObjectItemProperty("Site Roles", "WebAppSiteRoles");
        public static readonly ObjectItemProperty WebApplication = new ObjectItemProperty("Web Application", "WebApplication");
    }
}
