using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    /// <summary>
    /// AnonymousState enumeration
    /// </summary>
    /// <remarks>
    /// Defines the anoymous authentication state of the site. This is a mirror of the SPAnonymousState enumeration.
    /// </remarks>
    [DataContract]
    public enum AnonymousState
    {
        /// <summary>Disabled = 0</summary>
        [EnumMember]
        Disabled = 0,
        /// <summary>Enabled = 1</summary>
        [EnumMember]
        Enabled = 1,
        /// <summary>On = 2</summary>
        [EnumMember]
        On = 2
    }
}
