/*
 * Holds a property's Name and InternalName as settable strings, implementing
 * IReadOnlyPropertyNameChange; both stay null until assigned.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyNameChange : IReadOnlyPropertyNameChange
    {
        public string Name { get; set; }

        public string InternalName { get; set; }
    }
}
