using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    /// <summary>
    /// LockStatus enumeration.
    /// </summary>
    /// <remarks>
    /// Defines the lock state of the site collection. This is a mirror of the SPSiteLockStatus enumeration.
    /// </remarks>
    [DataContract]
    public enum LockStatus
    {
        /// <summary>Unknown = -1</summary>
        [EnumMember]
        Unknown = -1,
        /// <summary>NoLocked = 0</summary>
        [EnumMember]
        NoLocked = 0,
        /// <summary>AddContentPrevented = 1</summary>
        [EnumMember]
        AddContentPrevented = 1,
        /// <summary>ReadOnly = 2</summary>
        [EnumMember]
        ReadOnly = 2,
        /// <summary>NoAccess = 3</summary>
        [EnumMember]
        NoAccess = 3
    }
}
