namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    using Ellavan.AuditCore;

    /// <summary>
    /// Defines an interface for adding attributes to a node
    /// </summary>
    public interface INodeAttributesBuilder
    {
        /// <summary>
        /// Creates attributes and attaches them to node
        /// </summary>
        /// <param name="source">Node to attach to</param>
        void Build(IACNode source);
    }
}
