using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Determines that current site have anonymous permission or not
    /// </summary>
    [DataContract]
    public enum AnonymousAllowedState
    {
        /// <summary>
        /// Values are by position: Disabled is 0, Enabled 1, NotSupported 2; reordering changes the
        /// wire and stored numbers.
        /// </summary>
        [EnumMember]
        Disabled,
        [EnumMember]
        Enabled,
        [EnumMember]
        NotSupported
    }
}
