using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A managed object over a node already read; with ownsNode the node is disposed with it.
    /// </summary>
    public abstract class ManagedObjectNode2 : IManagedObjectNode
    {
        private readonly bool ownsNode;

        protected ManagedObjectNode2(IACNode source, string managedObjectName, bool ownsNode)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            Source = source;
            ManagedObjectName = managedObjectName;
            this.ownsNode = ownsNode;
        }

        protected ManagedObjectNode2(IACNode source, bool ownsNode)
            : this(source, source?.Name, ownsNode)
        {
        }

        protected IACNode Source { get; }

        public string ManagedObjectName { get; }

        public IACNode GetNode()
        {
            return Source.ShallowCopy();
        }

        public IACNode GetEmailsNode()
        {
            return Source.CheckChildByName(ManagedObjects.Item.Emails.Name) ?? Source.AddChild(ManagedObjects.Item.Emails.Name);
        }

        public void Dispose()
        {
            if (ownsNode)
                Source.Dispose();
        }
    }
}
