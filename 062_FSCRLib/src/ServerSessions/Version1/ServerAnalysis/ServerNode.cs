/*
 * Version1 node hierarchy: abstract Node holds FSCRLib.ServerAnalysis.ServerData, and ShareNode
 * adds share and volume data. The XmlInclude attributes let XML declared as Node carry BaseNode,
 * ShareNode or ClusterNode elements. Copy constructors chain from derived to base, and each copies
 * its own fields through Funcs.DeepCopy.
 */
using System;
using System.Xml.Serialization;
using System.Security.Principal;

namespace FSCRLib.ServerSessions.Version1.ServerAnalysis
{
    [Serializable]
    [XmlInclude(typeof(BaseNode))]
    [XmlInclude(typeof(ShareNode))]
    [XmlInclude(typeof(ClusterNode))]
    public abstract class Node
    {
        private FSCRLib.ServerAnalysis.ServerData serverData = new FSCRLib.ServerAnalysis.ServerData();

        protected Node() {}

        protected Node(Node node)
        {
            // A null source throws here, before any derived constructor body runs.
            if (node == null)
                throw new ArgumentNullException("node");

            ServerData = Funcs.DeepCopy(node.ServerData);
        }

        public FSCRLib.ServerAnalysis.ServerData ServerData
        {
            get { return serverData; }
            set { serverData = value; }
        }
    }

    [Serializable]
    public class ShareNode : Node
    {
        private Version1.ShareAnalysis.ShareData shareData = new Version1.ShareAnalysis.ShareData();
        private VolumeData volumeData = new VolumeData();

        /// <summary>
        /// Both ShareNode constructors are protected, so instances come only from subclasses.
        /// </summary>
        protected ShareNode() { }

        protected ShareNode(ShareNode node)
            : base(node)
        {
            if (node != null)
            {
                this.ShareData = Funcs.DeepCopy(node.ShareData);
                this.VolumeData = Funcs.DeepCopy(node.VolumeData);
            }
        }

        public Version1.ShareAnalysis.ShareData ShareData
        {
            get { return this.shareData; }
            set { this.shareData = value; }
        }
        public VolumeData VolumeData
        {
            get { return this.volumeData; }
            set { this.volumeData = value; }
        }
    }
}
