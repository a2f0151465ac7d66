/*
 * Folds one audit item into another: in every Merge overload the first argument x is the source
 * and the second, y, is changed in place. Custom checks come from an optional property merger, and
 * when none is set each of those checks reports true, so merging goes ahead.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public partial class AuditItemTreeMerger
    {
        private readonly bool _copyOnlyReference;
        private readonly IAuditItemPropertyMerger _customPropertyMerger;

        public AuditItemTreeMerger(bool copyOnlyReference, IAuditItemPropertyMerger customPropertyMerger)
        {
            _copyOnlyReference = copyOnlyReference;
            _customPropertyMerger = customPropertyMerger;
        }


        private bool Merge(AuditItem x, AuditItem y)
        {
            return _customPropertyMerger?.Merge(x, y) ?? true;
        }

        private bool Merge(WebAppAuditItem x, WebAppAuditItem y)
        {
            return _customPropertyMerger?.Merge(x, y) ?? true;
        }

        private bool Merge(SiteAuditItem x, SiteAuditItem y, bool isCentralAdministration)
        {
            return _customPropertyMerger?.Merge(x, y, isCentralAdministration) ?? true;
        }

        private static void Merge(SharePointAuditItem x, SharePointAuditItem y)
        {
            // x's Security flags are ORed onto y, so y keeps its own flags and gains x's.
            y.Security |= x.Security;
        }

        private void Merge(ListItemAuditItem x, ListItemAuditItem y, IEqualityComparer<ListItemAuditItem> comparer)
        {
            // Both the comparer and the custom check must pass, or y is left untouched.
            if (comparer.Equals(x, y) && Merge((AuditItem)x, (AuditItem)y))
            {
                Merge(x, y);
                y.ItemAuditOperations.AddRange(x.ItemAuditOperations);
            }
        }


        private Func<T, T> GetCopyStrategy<T>() where T : ICloneable<T>
        {
            return Utils.GetCopyStrategy<T>(_copyOnlyReference);
        }
    }
}
