/*
 * Like the property-value view, but with an internal name added.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyPropertyNameValue
    {
        string Name { get; }
        string InternalName { get; }
        string Value { get; }
    }
}
