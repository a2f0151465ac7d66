/*
 * Treats a change item as comparable only when neither side is partially loaded; a null side
 * counts as comparable, so items present on one side only pass.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal static class ChangeItemExtensions
    {
        public static bool IsComparable<T>(this ChangeItem<T> item)
            where T : class, ISupportPartiallyLoad
        {
            return IsComparable(item.OldValue) &&
                   IsComparable(item.NewValue);
        }

        private static bool IsComparable<T>(T x)
            where T : class, ISupportPartiallyLoad
        {
            if (x == null) return true;
            return !x.IsPartiallyLoad;
        }
    }
}
