/*
 * Supplies nodes through the creation-policy interface by handing each Create call to
 * ACNodeFactory.CreateNode.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive
{
    public class NodeFactory : ICreationPolicy<IACNode>
    {
        public IACNode Create()
        {
            return ACNodeFactory
                .CreateNode();
        }
    }
}
