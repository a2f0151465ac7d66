/*
 * Carries only a property's name and internal name, with no values.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyPropertyNameChange
    {
        string Name { get; }
        string InternalName { get; }
    }
}
