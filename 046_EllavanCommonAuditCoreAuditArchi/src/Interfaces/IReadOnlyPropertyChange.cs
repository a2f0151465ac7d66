/*
 * Read-only name, internal name and old and new string values of one changed property, named in
 * Names.PropertyChange.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    /// <summary>
    /// Represents changed property
    /// </summary>
    public interface IReadOnlyPropertyChange
    {
        string Name { get; }
        string InternalName { get; }
        string OldValue { get; }
        string NewValue { get; }
    }
}
