/*
 * Holds a property's added and removed values as single strings, not as collections.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyPropertyMultipleChange
    {
        string Name { get; }
        string InternalName { get; }
        string AddedValues { get; }
        string RemovedValues { get; }
    }
}
