/*
 * Read-only group identity (Id, Name, Sid, Domain) tied to an audit system and managed object.
 */
using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership
{
    public interface IReadOnlyGroup
    {
        Guid Id { get; }
        string Name { get; }
        string Sid { get; }
        string Domain { get; }
        Guid AuditSystem { get; }
        Guid ManagedObject { get; }
        string ManagedObjectName { get; }
    }
}
