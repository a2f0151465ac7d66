/*
 * Has the same four members as the property-change view; Names.DynamicPropertyChange supplies its
 * attribute names.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyDynamicPropertyChange
    {
        string Name { get; }
        string InternalName { get; }
        string OldValue { get; }
        string NewValue { get; }
    }
}
