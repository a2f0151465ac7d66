using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A managed object's node in the configuration store. The nodes given out are the caller's
    /// to dispose.
    /// </summary>
    public interface IManagedObjectNode : IDisposable
    {
        string ManagedObjectName { get; }

        IACNode GetNode();

        /// <summary>
        /// The report recipients' node, added when missing.
        /// </summary>
        IACNode GetEmailsNode();
    }
}
