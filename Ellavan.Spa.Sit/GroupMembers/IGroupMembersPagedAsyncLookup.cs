using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.GroupMembers
{
    /// <summary>
    /// Pages the members of an Active Directory group: each search returns one page and the
    /// continuation mark of the next; a null mark ends the group.
    /// </summary>
    public interface IGroupMembersPagedAsyncLookup : IGroupMembersPagedAsyncLookupService, IDisposable
    {
    }
}
