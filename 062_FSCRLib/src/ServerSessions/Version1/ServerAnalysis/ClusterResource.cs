/*
 * Describes one cluster resource by its name, the owner it currently has and the owners it may
 * have. PossibleOwners is get-only and pre-created, so deserialization and callers add to the
 * existing list.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.ServerSessions.Version1.ServerAnalysis
{
    [Serializable]
    public class ClusterResource
    {
        private String resourceName;
        private String currentOwner;
        private List<String> possibleOwners = new List<string>();

        public ClusterResource()
        { }

        public String ResourceName
        {
            get { return this.resourceName; }
            set { this.resourceName = value; }
        }
        public List<String> PossibleOwners
        {
            get { return this.possibleOwners; }
        }
        public String CurrentOwner
        {
            get { return this.currentOwner; }
            set { this.currentOwner = value; }
        }
    }
}
