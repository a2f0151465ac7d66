/*
 * Selects which properties of a snapshot change are kept in the audit and tags each kept property
 * with a visibility mask. The filter to use is looked up by the change's object type and change
 * type. A property named in that filter gets the Filtered mask, and any other property gets the
 * default filter mask. A property is kept only when its mask shares at least one bit with the
 * builder's visibility mask, and it is then converted by a visitor.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit
{
    class AuditObjectPropertiesBuilder : IAuditObjectPropertiesBuilder
    {
        private readonly VisibilityMasks _visibilityMask;
        private readonly IDictionary<SnapshotChangeFilterKey, AuditChangeFilter> _filters;
        private readonly VisibilityMasks _filterMask;

        public AuditObjectPropertiesBuilder(
            VisibilityMasks visibilityMask,
            IDictionary<SnapshotChangeFilterKey, AuditChangeFilter> filtersByObjAndChange,
            VisibilityMasks filterMask)
        {
            _visibilityMask = visibilityMask;
            _filters = filtersByObjAndChange;
            _filterMask = filterMask;
        }

        public IEnumerable<AuditObjectProperty> GetProperties(SnapshotChange snapshotChange)
        {
            SnapshotChangeFilterKey currentKey = GetKey(snapshotChange);
            var properties = new List<AuditObjectProperty>();
            foreach (var objectProperty in snapshotChange.ObjectProperties)
            {
                // For example, when _visibilityMask includes Filtered, a property listed in the
                // matching filter passes the check below, and properties outside the list pass
                // only if _filterMask overlaps _visibilityMask.
                VisibilityMasks propertyVisibilityMask = GetPropertyVisibilityMask(currentKey, objectProperty.Name);
                if (IsMatches(propertyVisibilityMask))
                    properties.Add(GetAuditObjectProperty(objectProperty, propertyVisibilityMask));
            }
            return properties;
        }

        private static AuditObjectProperty GetAuditObjectProperty(SnapshotProperty snapshotProperty, VisibilityMasks visibility)
        {
            var converter = new PropertyValueConverter(visibility);
            // The property dispatches to the converter according to its own type, and the
            // converter builds the audit property carrying the given visibility.
            snapshotProperty.Accept(converter);
            return converter.Property;
        }

        private bool IsMatches(VisibilityMasks visibility)
        {
            // Any shared bit is enough; the masks are not required to match exactly.
            return (visibility & _visibilityMask) != 0;
        }

        private VisibilityMasks GetPropertyVisibilityMask(SnapshotChangeFilterKey key, string propertyName)
        {
            // This is the default for every property that no filter lists, including every
            // property of a change whose key has no filter.
            var visibility = _filterMask;
            AuditChangeFilter filter;
            if (_filters.TryGetValue(key, out filter))
            {
                if (filter.Properties.Contains(propertyName))
                {
                    visibility = VisibilityMasks.Filtered;
                }
            }
            return visibility;
        }

        private static SnapshotChangeFilterKey GetKey(SnapshotChange change)
        {
            var result = new SnapshotChangeFilterKey(change.ObjectType, change.ChangeType);
            return result;
        }
    }
}
