/*
 * Carries only an error identifier, paired with the name Names.PropertyErrorCauseMessage.ErrorId.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    public interface IReadOnlyPropertyErrorCauseMessage
    {
        string ErrorId { get; }
    }
}
