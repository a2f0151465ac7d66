/*
 * Data-contract Principal subtype that adds no serialized members and only reports
 * PrincipalType.AdUser from GetPrincipalType.
 */
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    [DataContract]
    public class AdUser : Principal
    {
        public override PrincipalType GetPrincipalType()
        {
            return PrincipalType.AdUser;
        }
    }
}
