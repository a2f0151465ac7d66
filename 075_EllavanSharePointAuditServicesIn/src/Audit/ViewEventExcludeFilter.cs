using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Audit
{
    [DataContract]
    public class ViewEventExcludeFilter
    {
        public ViewEventExcludeFilter()
        {
            this.Reset();
        }

        /// <summary>
        /// Document locations (wildcards allowed) whose views are left out.
        /// </summary>
        [DataMember]
        public HashSet<string> ExcludeLocations { get; private set; }

        /// <summary>
        /// For an event time, how many views at that time were already read and are skipped.
        /// </summary>
        [DataMember]
        public Dictionary<DateTime, uint> ExcludeEvents { get; private set; }

        private void Reset()
        {
            this.ExcludeLocations = new HashSet<string>();
            this.ExcludeEvents = new Dictionary<DateTime, uint>();
        }

        /// <summary>
        /// The data contract serializer skips constructors, so without this hook the sets would
        /// stay null after deserialization.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            this.Reset();
        }
    }
}
