/*
 * Holds a property's Name and Value as settable strings, implementing IReadOnlyPropertyValue; it
 * has no InternalName.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyValue : IReadOnlyPropertyValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
