/*
 * Compares audit object properties and turns snapshot properties into audit properties.
 * PropertyValueConverter works as a visitor: each Visit call with a single-valued or multi-valued
 * source replaces Property with a new AuditObjectProperty. That property carries the source's
 * display name and value, plus the visibility masks given to the converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;

#nullable enable
namespace Ellavan.Spa.Core.Audit
{
    internal struct ObjectItemProperty
    {
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
    }

    internal class ObjectPropertyEqualityComparer : IEqualityComparer<AuditObjectProperty>
    {
        /// <summary>
        /// Equality depends only on DisplayName, compared ordinally and case-sensitively; two nulls
        /// match, but a null never matches a non-null.
        /// </summary>
        public bool Equals(AuditObjectProperty x, AuditObjectProperty y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null)
                return false;
            if (y is null)
                return false;
            return string.Equals(x.DisplayName, y.DisplayName);
        }

        public int GetHashCode(AuditObjectProperty x)
        {
            if (x is null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            return x.GetHashCode();
        }
    }

    public class PropertyValueConverter : IPropertyVisitor
    {
        /// <summary>
        /// Holds the result of the most recent Visit; it stays null until the first call.
        /// </summary>
        public AuditObjectProperty Property { get; private set; }

        private readonly VisibilityMasks _visibility;

        public PropertyValueConverter(VisibilityMasks visibility)
        {
            _visibility = visibility;
        }

        private void SetProperty(AuditObjectProperty property)
        {
            Property = property;
        }

        public void Visit(SingleProperty source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            SetProperty(new AuditObjectProperty(_visibility)
            {
                DisplayName = source.DisplayName,
                Value = source.Value,
            });
        }

        public void Visit(MultipleProperty source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            SetProperty(new AuditObjectProperty(_visibility)
            {
                DisplayName = source.DisplayName,
                Value = string.Join(", ", source.Values.ToArray()),
            });
        }
    }
}
