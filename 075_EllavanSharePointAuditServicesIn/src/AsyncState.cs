using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Describes async method state
    /// </summary>
    [DataContract]
    public enum AsyncState
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value matches no named state.
        /// </summary>
        [EnumMember]
        Ready = 1,

        [EnumMember]
        Starting,

        [EnumMember]
        Working,

        [EnumMember]
        Finished,

        // The state 005 waits for beside Finished, when the last update ended in an error.
        [EnumMember]
        FinishedError
    }
}
