/*
 * Extension overloads that append snapshot properties to a collection. A single string becomes a
 * SingleProperty, and a sequence of strings becomes a MultipleProperty whose Values are assigned
 * from it. The ObjectItemProperty overloads pass on its DisplayName and Name to the matching
 * string-based overload.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal static class SnapshotExtensions
    {
        public static void Add(this ICollection<SnapshotProperty> x, string displayName, string name, IEnumerable<string> values)
        {
            var property = new MultipleProperty(displayName, name);
            property.Values.Assign(values);
            x.Add(property);
        }

        public static void Add(this ICollection<SnapshotProperty> x, ObjectItemProperty property, IEnumerable<string> values)
        {
            x.Add(property.DisplayName, property.Name, values);
        }

        public static void Add(this ICollection<SnapshotProperty> x, string displayName, string name, string value)
        {
            x.Add(new SingleProperty(displayName, name, value));
        }

        public static void Add(this ICollection<SnapshotProperty> x, ObjectItemProperty property, string value)
        {
            x.Add(property.DisplayName, property.Name, value);
        }
    }
}
