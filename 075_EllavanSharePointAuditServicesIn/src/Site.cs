/*
 * Serializable site description adding absolute and relative URLs, storage usage and a read-only
 * flag to ServerObject's Id and display name.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Web site access rights (NOT security scope).
    /// </summary>
    [DataContract]
    public class Site : ServerObject
    {
        #region Data members

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string RelativeUrl { get; set; }

        [DataMember]
        public long StorageUsage { get; set; }

        [DataMember]
        public bool IsReadOnly { get; set; }

        #endregion Data members

        /// <summary>
        /// The parameterless constructor leaves every member at its default.
        /// </summary>
        public Site()
        {
        }
    }
}
