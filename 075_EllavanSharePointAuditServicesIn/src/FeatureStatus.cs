using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Represents the status of a feature
    /// </summary>
    [DataContract]
    public enum FeatureStatus
    {
        /// <summary>
        /// The feature is activated
        /// </summary>
        [EnumMember]
        Activated,

        /// <summary>
        /// The feature is deactivated
        /// </summary>
        [EnumMember]
        Deactivated
    }
}
