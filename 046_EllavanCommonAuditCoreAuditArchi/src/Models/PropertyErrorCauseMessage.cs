/*
 * Carries a single error identifier as a string, readable through
 * IReadOnlyPropertyErrorCauseMessage.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class PropertyErrorCauseMessage : IReadOnlyPropertyErrorCauseMessage
    {
        public string ErrorId { get; set; }
    }
}
