/*
 * Read-only name, internal name and old and new values; Names.AttemptPropertyChange holds the
 * matching names.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyAttemptPropertyChange
    {
        string Name { get; }
        string InternalName { get; }
        string OldValue { get; }
        string NewValue { get; }
    }
}
