using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Adds change details: a single value's old and new value, or the values added to and
    /// removed from a list (nothing where the lists hold the same values).
    /// </summary>
    internal static class DetailsChangeHelper
    {
        public static void Add(this ICollection<ChangeDetail> details, string displayName, string name, string oldValue, string newValue)
        {
            details.Add(new SingleChangeDetail(displayName, name, new ChangeItem<string> { OldValue = oldValue, NewValue = newValue }));
        }

        public static void Add(this ICollection<ChangeDetail> details, ObjectItemProperty property, string oldValue, string newValue)
        {
            Add(details, property.DisplayName, property.Name, oldValue, newValue);
        }

        public static void Add<T>(this ICollection<ChangeDetail> details, IEnumerable<T> oldValues, IEnumerable<T> newValues, string displayName, string name, Func<T, string> toString)
        {
            var oldSet = new HashSet<string>((oldValues ?? Enumerable.Empty<T>()).Select(toString), StringComparer.OrdinalIgnoreCase);
            var newSet = new HashSet<string>((newValues ?? Enumerable.Empty<T>()).Select(toString), StringComparer.OrdinalIgnoreCase);
            var detail = new MultiChangeDetail(displayName, name);
            foreach (var x in newSet.Where(x => !oldSet.Contains(x)))
            {
                detail.Added.Add(x);
            }
            foreach (var x in oldSet.Where(x => !newSet.Contains(x)))
            {
                detail.Removed.Add(x);
            }
            if (detail.Added.Count > 0 || detail.Removed.Count > 0)
            {
                details.Add(detail);
            }
        }

        public static void Add<T>(this ICollection<ChangeDetail> details, IEnumerable<T> oldValues, IEnumerable<T> newValues, ObjectItemProperty property, Func<T, string> toString)
        {
            Add(details, oldValues, newValues, property.DisplayName, property.Name, toString);
        }

        public static KeyValuePair<string, string> CreatePair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// "Name: value; Name: value" in the given culture's list layout.
        /// </summary>
        public static string BuildDetailString(IFormatProvider provider, params KeyValuePair<string, string>[] pairs)
        {
            return string.Join("; ", pairs.Select(x => string.Format(provider, "{0}: {1}", x.Key, x.Value)));
        }
    }

    /// <summary>
    /// The properties the snapshot changes of every object kind share.
    /// </summary>
    internal static class CommonItems
    {
        public static readonly ObjectItemProperty Address = new ObjectItemProperty { DisplayName = "Address", Name = "Address" };
        public static readonly ObjectItemProperty CentralAdministration = new ObjectItemProperty { DisplayName = "Central Administration", Name = "CentralAdministration" };
        public static readonly ObjectItemProperty ContentDatabase = new ObjectItemProperty { DisplayName = "Content Database", Name = "ContentDatabase" };
        public static readonly ObjectItemProperty ContentDatabaseServer = new ObjectItemProperty { DisplayName = "Content Database Server", Name = "ContentDatabaseServer" };
        public static readonly ObjectItemProperty DenyPermissions = new ObjectItemProperty { DisplayName = "Deny Permissions", Name = "DenyPermissions" };
        public static readonly ObjectItemProperty DisplayName = new ObjectItemProperty { DisplayName = "Display Name", Name = "DisplayName" };
        public static readonly ObjectItemProperty GrantPermissions = new ObjectItemProperty { DisplayName = "Grant Permissions", Name = "GrantPermissions" };
        public const string LockForDeletion = "Locked for deletion";
        public const string LockStatus = "Lock status";
        public const string LockStatusTooltip = "LockStatus";
        public static readonly ObjectItemProperty Name = new ObjectItemProperty { DisplayName = "Name", Name = "Name" };
        public const string NoAccess = "No access";
        public const string NotLocked = "Not locked";
        public static readonly ObjectItemProperty Permission = new ObjectItemProperty { DisplayName = "Permission", Name = "Permission" };
        public static readonly ObjectItemProperty PermissionInheritance = new ObjectItemProperty { DisplayName = "Permission Inheritance", Name = "PermissionInheritance" };
        public const string QuotaTemplate = "Quota template";
        public const string QuotaTemplateTooltip = "QuotaTemplate";
        public const string ReadOnly = "Read only";
        public static readonly ObjectItemProperty SiteCollection = new ObjectItemProperty { DisplayName = "Site Collection", Name = "SiteCollection" };
        public static readonly ObjectItemProperty SolutionState = new ObjectItemProperty { DisplayName = "Solution State", Name = "SolutionState" };
        public static readonly ObjectItemProperty Status = new ObjectItemProperty { DisplayName = "Status", Name = "Status" };
        public static readonly ObjectItemProperty Template = new ObjectItemProperty { DisplayName = "Template", Name = "Template" };
        public static readonly ObjectItemProperty Url = new ObjectItemProperty { DisplayName = "URL", Name = "Url" };
        public static readonly ObjectItemProperty Users = new ObjectItemProperty { DisplayName = "Users", Name = "Users" };
        public static readonly ObjectItemProperty WebAppSiteRoles = new ObjectItemProperty { DisplayName = "Site Roles", Name = "WebAppSiteRoles" };
        public static readonly ObjectItemProperty WebApplication = new ObjectItemProperty { DisplayName = "Web Application", Name = "WebApplication" };
    }

    /// <summary>
    /// The properties of a list the view changes carry.
    /// </summary>
    internal static class ListItems
    {
        public static readonly ObjectItemProperty ListId = new ObjectItemProperty { DisplayName = "List ID", Name = "ListId" };
        public static readonly ObjectItemProperty ListTemplate = new ObjectItemProperty { DisplayName = "List template", Name = "ListTemplate" };
        public static readonly ObjectItemProperty ListTitle = new ObjectItemProperty { DisplayName = "List title", Name = "ListTitle" };
        public static readonly ObjectItemProperty WebSiteUrl = new ObjectItemProperty { DisplayName = "Site URL", Name = "WebSiteUrl" };
    }
}
