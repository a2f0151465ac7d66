/*
 * Caches collected nodes by server name, ignoring case, so a server already in the cache is
 * returned without collecting again. On a miss it looks up the server's type, gets a collector for
 * that type and stores the result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FSCRLib.Impl;

namespace FSCRLib.ServerAnalysis
{
    internal class NodeCache
    {
        private Impl.INodeServerTypeProvider2 nodeServerTypeProvider;
        private INodeInfoCollectorFactory nodeInfoCollectorFactory;

        private Dictionary<string, BaseNode> nodes = new Dictionary<string, BaseNode>(StringComparer.OrdinalIgnoreCase);

        public NodeCache(INodeInfoCollectorFactory nodeInfoCollectorFactory, Impl.INodeServerTypeProvider2 nodeServerTypeProvider)
        {
            this.nodeServerTypeProvider = nodeServerTypeProvider;
            this.nodeInfoCollectorFactory = nodeInfoCollectorFactory;
        }

        public BaseNode Collect(string serverName, NetworkCredential credentials)
        {
            BaseNode node;
            // The lock covers only the lookup and the insert; collection runs outside it, so a
            // slow server does not hold up lookups for others.
            lock (nodes)
            {
                if (nodes.TryGetValue(serverName, out node))
                    return node;
            }

            // Errors raised during collection go to a new DiscoveryErrorsListener created for this
            // server name.
            node = nodeInfoCollectorFactory.GetNodeInfoCollector(nodeServerTypeProvider.GetServerType(serverName, credentials)).CollectNodeInfo(serverName, credentials, new DiscoveryErrorsListener(serverName));

            lock (nodes)
            {
                nodes.Add(serverName, node);
            }

            return node;
        }
    }
}
