/*
 * Records a change to a multi-valued property, keeping the added values and the removed values
 * each as one string.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyMultipleChange : IReadOnlyPropertyMultipleChange
    {
        public string Name { get; set; }

        public string InternalName { get; set; }

        public string AddedValues { get; set; }

        public string RemovedValues { get; set; }
    }
}
