/*
 * The account counterpart of the group view, with an extra CollectionTime. Names.MembershipAccount
 * has no Domain or CollectionTime entry for it.
 */
using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership
{
    public interface IReadOnlyMembershipAccount
    {
        Guid Id { get; }
        string Name { get; }
        string Sid { get; }
        string Domain { get; }
        DateTime CollectionTime { get; }
        Guid AuditSystem { get; }
        Guid ManagedObject { get; }
        string ManagedObjectName { get; }
    }
}
