/*
 * Principal subtype that reports itself as PrincipalType.AdGroup; it adds no members of its own.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    public class AdGroup : Principal
    {
        public override PrincipalType GetPrincipalType()
        {
            return PrincipalType.AdGroup;
        }
    }
}
