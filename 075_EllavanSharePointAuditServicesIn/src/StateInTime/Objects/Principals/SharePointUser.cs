/*
 * Principal subtype for a SharePoint user that adds one optional serialized flag, IsSystem, and
 * reports PrincipalType.SpUser.
 */
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    [DataContract]
    public class SharePointUser : Principal
    {
        [DataMember]
        public bool IsSystem { get; set; }

        public override PrincipalType GetPrincipalType()
        {
            return PrincipalType.SpUser;
        }
    }
}
