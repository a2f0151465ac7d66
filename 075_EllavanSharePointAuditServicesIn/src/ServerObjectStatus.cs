using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Per-object load outcome; with no LoadError set, the object counts as loaded.
    /// </summary>
    [DataContract]
    public class ServerObjectStatus
    {
        public ServerObjectStatus()
        {
        }

        /// <summary>
        /// Copies only LoadError, which is the sole state this type holds.
        /// </summary>
        public ServerObjectStatus(ServerObjectStatus other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            LoadError = other.LoadError;
        }

        /// <summary>
        /// If true, object was loaded successfully and <see cref="LoadError"/> should be ignored.
        /// </summary>
        public bool IsContentLoaded
        {
            // Both null and "" count as success, so a whitespace-only message would still count as
            // a failure.
            get { return string.IsNullOrEmpty(LoadError); }
        }

        /// <summary>
        /// If null or empty, object was loaded successfully.
        /// </summary>
        [DataMember]
        public string LoadError { get; set; }
    }
}
