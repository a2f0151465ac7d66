/*
 * Holds one property change: the property's name and internal name, and its old and new values as
 * strings.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyChange : IReadOnlyPropertyChange
    {
        public string Name { get; set; }

        public string InternalName { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }
    }
}
