/*
 * Supplies group membership service clients, both through the inherited creation policy and
 * through a direct getter.
 */
using Ellavan.Spa.Common;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Services
{
    public interface IGroupMembershipServiceProvider : ICreationPolicy<GroupMembershipServiceClient>
    {
        GroupMembershipServiceClient GetGroupMembershipService();
    }
}
