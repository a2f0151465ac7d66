/*
 * Version0 node model: Node pairs server data with share data, and ClusterNode adds a cluster name
 * and its resources. XmlInclude on Node lets a list declared as Node hold ClusterNode entries in
 * XML. The copy constructors copy both parts through Funcs.DeepCopy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Principal;

namespace FSCRLib.ServerSessions.Version0.ServerAnalysis
{
    [Serializable]
    [XmlInclude(typeof(ClusterNode))]
    public class Node
    {
        private ServerData serverData = new ServerData();
        private Version1.ShareAnalysis.ShareData shareData = new Version1.ShareAnalysis.ShareData();

        public Node() { }

        public Node(Node node)
        {
            // A null source is rejected before any copying; ClusterNode(Node) gets this check
            // through base.
            if (node == null)
                throw new ArgumentNullException("node");

            ServerData = Funcs.DeepCopy(node.ServerData);
            this.ShareData = Funcs.DeepCopy(node.ShareData);
        }

        public ServerData ServerData
        {
            get { return serverData; }
            set { serverData = value; }
        }
        public Version1.ShareAnalysis.ShareData ShareData
        {
            get { return this.shareData; }
            set { this.shareData = value; }
        }
    }

    [Serializable]
    public class ClusterNode : Node
    {
        private String clusterName;
        private List<Version1.ServerAnalysis.ClusterResource> resourceList = new List<Version1.ServerAnalysis.ClusterResource>();

        public ClusterNode() { }
        /// <summary>
        /// Only the base parts are copied, so the new node starts with a null ClusterName and an
        /// empty ResourceList even when the source is a ClusterNode.
        /// </summary>
        public ClusterNode(Node node) : base(node) { }

        public String ClusterName
        {
            get { return this.clusterName; }
            set { this.clusterName = value; }
        }
        public List<Version1.ServerAnalysis.ClusterResource> ResourceList
        {
            get
            {
                // The list is recreated when the field is null, so callers never receive null.
                if (this.resourceList == null)
                    this.resourceList = new List<Version1.ServerAnalysis.ClusterResource>();
                return this.resourceList;
            }
        }
    }
}
