/*
 * Describes a group by Id, name, Sid and domain, tied by Guid to an audit system and managed
 * object, and readable through IReadOnlyGroup.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership;
using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Models.Membership
{
    public class Group : IReadOnlyGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Sid { get; set; }

        public string Domain { get; set; }

        public Guid AuditSystem { get; set; }

        public Guid ManagedObject { get; set; }

        public string ManagedObjectName { get; set; }
    }
}
