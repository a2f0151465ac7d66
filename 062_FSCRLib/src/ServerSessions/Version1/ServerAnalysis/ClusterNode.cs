/*
 * Version1 cluster node: a BaseNode extended with a cluster name and a list of cluster resources.
 * The copy constructor copies only the BaseNode part, leaving the name null and the resource list
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace FSCRLib.ServerSessions.Version1.ServerAnalysis
{
    [Serializable]
    public class ClusterNode : BaseNode
    {
        private String clusterName;
        private List<ClusterResource> resourceList = new List<ClusterResource>();

        public ClusterNode() { }
        public ClusterNode(BaseNode node) : base(node) { }

        public String ClusterName
        {
            get { return this.clusterName; }
            set { this.clusterName = value; }
        }
        public List<ClusterResource> ResourceList
        {
            get
            {
                // The list is recreated when the field is null, so callers never receive null.
                if (this.resourceList == null)
                    this.resourceList = new List<ClusterResource>();
                return this.resourceList;
            }
        }
    }
}
