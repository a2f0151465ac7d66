/*
 * Read-only account view that exposes nothing but a name.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyAccount
    {
        string Name { get; }
    }
}
