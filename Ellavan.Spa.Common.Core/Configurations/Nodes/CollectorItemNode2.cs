using System;
using Ellavan.AuditCore;
using ScopeItem = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.AuditedSystems.Item.ScopeItems.Item;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A collector's scope item over its node; with ownsNode the node is disposed with it.
    /// </summary>
    public class CollectorItemNode2 : ICollectorItemNode
    {
        private readonly bool ownsNode;

        public CollectorItemNode2(IACNode source, bool ownsNode)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            Source = source;
            this.ownsNode = ownsNode;
        }

        protected IACNode Source { get; }

        public string ItemId
        {
            get { return Source.Name; }
        }

        public string ItemValue
        {
            get { return Source.GetAttributeString(ScopeItem.Value, Source.Name); }
        }

        public IACNode GetAccountNode()
        {
            return Source.CheckChildByName(ScopeItem.Account.Name);
        }

        public void Dispose()
        {
            if (ownsNode)
                Source.Dispose();
        }
    }
}
