using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Anonymous users access policy for web application
    /// Needed for set/get anonymous policy for production site
    /// </summary>
    [DataContract]
    public enum AnonymousPolicy
    {
        /// <summary>
        /// None is 0 and the default; inserting a member shifts DenyWrite and DenyAll.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        DenyWrite,
        [EnumMember]
        DenyAll,
        // Anonymous access on or off, as the Spa core shows a zone.
        [EnumMember]
        Enabled = 0x10,
        [EnumMember]
        Disabled = 0x11
    }
}
