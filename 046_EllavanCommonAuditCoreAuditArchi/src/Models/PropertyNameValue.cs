/*
 * Holds a property's Name, InternalName and Value as settable strings, implementing
 * IReadOnlyPropertyNameValue; every property stays null until assigned.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyNameValue : IReadOnlyPropertyNameValue
    {
        public string Name { get; set; }

        public string InternalName { get; set; }

        public string Value { get; set; }
    }
}
