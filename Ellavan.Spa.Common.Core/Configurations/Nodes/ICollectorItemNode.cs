using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// One scope item of a collector.
    /// </summary>
    public interface ICollectorItemNode : IDisposable
    {
        /// <summary>
        /// The item's account node, or null.
        /// </summary>
        IACNode GetAccountNode();
    }
}
