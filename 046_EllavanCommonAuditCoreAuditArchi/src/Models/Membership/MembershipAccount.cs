/*
 * Describes a membership account by Id, name, Sid and domain, plus when it was collected and which
 * audit system and managed object it belongs to.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership;
using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Models.Membership
{
    public class MembershipAccount : IReadOnlyMembershipAccount
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Sid { get; set; }

        public string Domain { get; set; }

        public DateTime CollectionTime { get; set; }

        public Guid AuditSystem { get; set; }

        public Guid ManagedObject { get; set; }

        public string ManagedObjectName { get; set; }
    }
}
