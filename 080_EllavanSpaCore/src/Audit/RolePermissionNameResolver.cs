/*
 * Maps role permission values to localized display names for audit output. A single static
 * dictionary is built once from the project's resource strings and pairs each listed
 * RolePermissions member with its text. GetFriendlyName looks a value up in that dictionary and
 * returns a shared not-found text when the value has no entry.
 */
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Audit
{
    internal static class RolePermissionNameResolver
    {
        /// <summary>
        /// Built by the static initializer when the class is first used. The resource strings are
        /// fetched at that moment, so the table keeps the text for the culture in effect then and
        /// does not follow later culture changes.
        /// </summary>
        private static readonly IDictionary<RolePermissions, string> RoleSettings = CreateLocalization();

        /// <summary>
        /// Lookup is by exact value. Any RolePermissions value without its own entry below returns
        /// Resources.AuditObjectNotFound instead of throwing.
        /// </summary>
        public static string GetFriendlyName(RolePermissions right)
        {
            return RoleSettings.TryGetValue(right, Resources.AuditObjectNotFound);
        }

        private static IDictionary<RolePermissions, string> CreateLocalization()
        {
            // The collection initializer calls Add for each entry, so a repeated key throws
            // ArgumentException, and so do two enum members that share one numeric value. Inside
            // the static initializer that surfaces as a TypeInitializationException on first use,
            // and the class stays unusable.
            return new Dictionary<RolePermissions, string>
            {
                {RolePermissions.AddAndCustomizePages, Properties.Resources.PermissionAddAndCustomizePages},
                {RolePermissions.AddDelPrivateWebParts, Properties.Resources.PermissionAddDelPrivateWebParts},
                {RolePermissions.AddListItems, Properties.Resources.PermissionsAddListItems},
                {RolePermissions.ApplyStyleSheets, Properties.Resources.PermissionsApplyStyleSheets},
                {RolePermissions.ApplyThemeAndBorder, Properties.Resources.PermissionsApplyThemeAndBorder},
                {RolePermissions.ApproveItems, Properties.Resources.PermissionsApproveItems},
                {RolePermissions.BrowseDirectories, Properties.Resources.PermissionsBrowseDirectories},
                {RolePermissions.BrowseUserInfo, Properties.Resources.PermissionsBrowseUserInfo},
                {RolePermissions.CancelCheckout, Properties.Resources.PermissionsCancelCheckout},
                {RolePermissions.CreateAlerts, Properties.Resources.PermissionsCreateAlerts},
                {RolePermissions.CreateGroups, Properties.Resources.PermissionsCreateGroups},
                {RolePermissions.CreateSSCSite, Properties.Resources.PermissionsCreateSSCSite},
                {RolePermissions.DeleteListItems, Properties.Resources.PermissionsDeleteItems},
                {RolePermissions.DeleteVersions, Properties.Resources.PermissionsDeleteVersions},
                {RolePermissions.EditListItems, Properties.Resources.PermissionsEditListItems},
                {RolePermissions.EditMyUserInfo, Properties.Resources.PermissionsEditMyUserInfo},
                {RolePermissions.EnumeratePermissions, Properties.Resources.PermissionsEnumeratePermissions},
                {RolePermissions.ManageAlerts, Properties.Resources.PermissionsManageAlerts},
                {RolePermissions.ManageLists, Properties.Resources.PermissionsManageLists},
                {RolePermissions.ManagePermissions, Properties.Resources.PermissionsManagePermissions},
                {RolePermissions.ManagePersonalViews, Properties.Resources.PermissionsManagePersonalViews},
                {RolePermissions.ManageSubwebs, Properties.Resources.PermissionsManageSubwebs},
                {RolePermissions.ManageWeb, Properties.Resources.PermissionsManageWeb},
                {RolePermissions.AnonymousSearchAccessWebLists, Properties.Resources.PermissionsAnonymousSearchAccessWebLists},
                {RolePermissions.Open, Properties.Resources.PermissionsOpen},
                {RolePermissions.OpenItems, Properties.Resources.PermissionsOpenItems},
                {RolePermissions.UpdatePersonalWebParts, Properties.Resources.PermissionsUpdatePersonalWebParts},
                {RolePermissions.UseClientIntegration, Properties.Resources.PermissionsUseClientIntegration},
                {RolePermissions.UseRemoteAPIs, Properties.Resources.PermissionsUseRemoteAPIs},
                {RolePermissions.ViewFormPages, Properties.Resources.PermissionsViewFormPages},
                {RolePermissions.ViewListItems, Properties.Resources.PermissionsViewListItems},
                {RolePermissions.ViewPages, Properties.Resources.PermissionsViewPages},
                {RolePermissions.AnonymousSearchAccessList, Properties.Resources.PermissionsAnonymousSearchAccessList},
                {RolePermissions.ViewUsageData, Properties.Resources.PermissionsViewUsageData},
                {RolePermissions.ViewVersions, Properties.Resources.PermissionsViewVersions},
            };
        }
    }
}
