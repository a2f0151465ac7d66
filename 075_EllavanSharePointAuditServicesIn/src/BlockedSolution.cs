/*
 * Serializable record of a solution file that was blocked, carrying its file name, a message and
 * its signature as text.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class BlockedSolution
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Solution signature in string form.
        /// </summary>
        [DataMember]
        public string Signature { get; set; }
    }
}
