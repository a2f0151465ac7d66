/*
 * Kinds of security principal. Unknown is zero, so an unset field defaults to it, and SpUser comes
 * last at 5, after ExternalPrincipal.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    [DataContract]
    public enum PrincipalType
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        AdUser = 1,
        [EnumMember]
        AdGroup = 2,
        [EnumMember]
        SpGroup = 3,
        [EnumMember]
        ExternalPrincipal = 4,
        [EnumMember]
        SpUser = 5
    }
}
