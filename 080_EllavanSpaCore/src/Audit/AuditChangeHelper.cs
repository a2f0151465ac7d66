/*
 * Wraps an existing AuditChange record so callers can set its change type and object identity, and
 * add two kinds of entries to it: change details, which hold old and new values, and object
 * properties, which carry a visibility mask. Every setter and Add method writes straight into the
 * wrapped record, so the helper keeps no state of its own and changes show on the source object at
 * once. Property entries differ by mask (Database or SharePoint) and by the IsObjProps flag.
 */
using System;
using Ellavan.Spa.Common.Data.Audit;

namespace Ellavan.Spa.Core.Audit
{
    internal class AuditChangeHelper
    {
        private readonly AuditChange source;
        public AuditChangeHelper(AuditChange source)
        {
            // Failing here at construction lets every later member use source without its own null
            // check.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            this.source = source;
        }

        public AuditChangeType ChangeType { get => source.ChangeType; set => source.ChangeType = value; }
        public string ObjectType { get => source.ObjectType; set => source.ObjectType = value; }
        public string ObjectPath { get => source.ObjectPath; set => source.ObjectPath = value; }
        public string ObjectUrl { get => source.ObjectUrl; set => source.ObjectUrl = value; }

        public void AddMultipleDetail(string displayName, string oldValue, string newValue)
        {
            AddDetail(displayName, oldValue, newValue, true);
        }

        public void AddDetail(string displayName, string oldValue, string newValue)
        {
            AddDetail(displayName, oldValue, newValue, false);
        }

        public void AddDatabaseProperty(string displayName, string value)
        {
            source.ObjectProperties.Add(new AuditObjectProperty(VisibilityMasks.Database)
            {
                DisplayName = displayName,
                Value = value,
                IsObjProps = true,
            });
        }

        public void AddProperty(string displayName, string value)
        {
            source.ObjectProperties.Add(new AuditObjectProperty(VisibilityMasks.SharePoint)
            {
                DisplayName = displayName,
                Value = value,
                IsObjProps = true,
            });
        }

        /// <summary>
        /// Works like the two-argument overload but lets the caller choose IsObjProps, which the
        /// two-argument form always sets to true.
        /// </summary>
        public void AddProperty(string displayName, string value, bool isObjProp)
        {
            source.ObjectProperties.Add(new AuditObjectProperty(VisibilityMasks.SharePoint)
            {
                DisplayName = displayName,
                Value = value,
                IsObjProps = isObjProp,
            });
        }

        /// <summary>
        /// Shared by AddDetail and AddMultipleDetail, which differ only in IsMultipleValue; Name is
        /// also set to the display name, so both fields hold the same text.
        /// </summary>
        private void AddDetail(string displayName, string oldValue, string newValue, bool isMultiValue)
        {
            source.ChangeDetails.Add(new AuditChangeDetail()
            {
                DisplayName = displayName,
                Name = displayName,
                OldValue = oldValue,
                NewValue = newValue,
                IsMultipleValue = isMultiValue
            });
        }

        /// <summary>
        /// Joins the two parts with a single slash and no trimming, so "Lists/Tasks" and "Item 1"
        /// give "Lists/Tasks/Item 1". The invariant culture keeps the result the same whatever the
        /// thread's culture is.
        /// </summary>
        public static string GetListItemObjectPath(string listUrl, string itemDisplayName)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}", listUrl, itemDisplayName);
        }
    }
}
