/*
 * Sequential layout marshals the fields in declared order: category GUID, audit event option, then
 * subcategory GUID.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.ALE.DomainModel.Network;

[StructLayout(LayoutKind.Sequential)]
internal sealed class AuditPolicyEntry
{
    public Guid CategoryGuid;
    public AuditEventOption Option;
    public Guid SubcategoryGuid;
}
