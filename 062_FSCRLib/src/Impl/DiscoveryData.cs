/*
 * Holds what discovery needs and produces for one server node: the node itself, the share paths to
 * examine, a flag that asks for every server share, and a share-info collection that other code
 * fills in. The class is serializable, and the protected parameterless constructor leaves the node
 * null.
 */
using FSCRLib.ServerAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FSCRLib.Streams.Util;
using FSCRLib.ServerSessions;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.Impl
{
    [Serializable]
    public class DiscoveryData
    {
        private bool collectAllServerShares = false;
        protected DiscoveryData() { }

        public DiscoveryData(BaseNode node)
        {
            this.node = node;
        }

        public DiscoveryData(BaseNode node, ICollection<SharePath> spList) : this(node)
        {
            // Copies the caller's paths into a new list, so later changes to spList do not reach
            // this object; a null spList makes the List constructor throw.
            this.sharePaths = 
                new Collection<SharePath>(new List<SharePath>(spList));
        }

        public bool CollectAllServerShares
        {
            get { return collectAllServerShares; }
            set { collectAllServerShares = value; }
        }

        /// <summary>
        /// Only the reference is read-only; callers add discovered shares straight into this
        /// collection.
        /// </summary>
        private ICollection<ShareInfo> serverShares = new Collection<ShareInfo>();

        public ICollection<ShareInfo> ServerShares
        {
            get { return serverShares; }
        }

        private Collection<SharePath> sharePaths = new Collection<SharePath>();

        public ICollection<SharePath> SharePaths
        {
            get { return sharePaths; }
        }

        private BaseNode node;
        
        public FSCRLib.ServerAnalysis.BaseNode Node
        {
            get { return node; }
            set { node = value; }
        }
       

    }
}
