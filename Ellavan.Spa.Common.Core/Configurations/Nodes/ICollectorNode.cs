using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A collector's node under a managed object's audited systems.
    /// </summary>
    public interface ICollectorNode : IDisposable
    {
        IACNode GetNode();

        /// <summary>
        /// Null when missing, unless createIfNotExists adds it.
        /// </summary>
        IACNode GetWorkstationNode(bool createIfNotExists);

        /// <summary>
        /// The scope item nodes whose audited item is itemValue.
        /// </summary>
        ICollection<IACNode> GetItemNodes(string itemValue);
    }
}
