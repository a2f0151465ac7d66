/*
 * Abstract base for domain nodes, each holding one ServerData record. The attributes register the
 * derived node types for XML and data-contract serialization.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security.Principal;
using FSCRLib.Impl;
using Funcs = FSCRLib.Funcs;

namespace FSCRLib.ServerAnalysis
{
    /// <summary>
    /// A node in a domain
    /// </summary>
    [Serializable]
    [KnownType(typeof(ShareNode))]
    [KnownType(typeof(ClusterNode))]
    [KnownType(typeof(BaseNode))]
    [XmlInclude(typeof(BaseNode))]
    [XmlInclude(typeof(ShareNode))]
    [XmlInclude(typeof(ClusterNode))]
    public abstract class Node
    {
        private ServerData serverData = new ServerData();

        protected Node() { }
        /// <summary>
        /// Deep-copies ServerData so the new node and the source never share one record; a null
        /// node throws ArgumentNullException.
        /// </summary>
        protected Node(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            this.ServerData = Funcs.DeepCopy(node.ServerData);
        }

        public ServerData ServerData
        {
            get { return serverData; }
            set { this.serverData = value; }
		}
	}
}
