/*
 * Mutable model holding only a Name, exposed through IReadOnlyAccount.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class Account : IReadOnlyAccount
    {
        public string Name { get; set; }
    }
}
