/*
 * Serializable container that pairs a volumes map with a list of errors. The error list starts
 * empty and can only be filled through the getter, never replaced from outside.
 */
using System;
using System.Collections.ObjectModel;
using FSCRLib.ServerSessions;
using FSCRLib.VolumeManagement;
using FSCRLib.Impl;
using System.Runtime.Serialization;


namespace FSCRLib.Agent.Operations
{
    [Serializable()]
    class ProspectingResult
    {
        private VolumesMap map;
        private Collection<Error> errorList = new Collection<Error>();

        public ProspectingResult() { }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext sc)
        {
            // Before serialization the collection is rebuilt over a fresh List copy, so an
            // ErrorList reference taken earlier no longer points at the stored one.
            if (this.errorList != null)
                errorList = new Collection<Error>(new System.Collections.Generic.List<Error>(this.errorList));
        }

        public VolumesMap Map
        {
            get { return this.map; }
            set { this.map = value; }
        }

        public Collection<Error> ErrorList
        {
            get { return this.errorList; }
        }
    }
}
