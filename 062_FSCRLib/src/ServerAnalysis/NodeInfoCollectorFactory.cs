/*
 * Maps a ServerType to a new collector instance for that platform. The Windows and NetApp
 * collectors receive the server-info provider, while the Celerra and Isilon ones are built without
 * it.
 */
using System;
using FSCRLib.TaskInfo;
using FSCRLib.Impl;

namespace FSCRLib.ServerAnalysis
{
    /// <summary>
    /// Функции не добавлять
    /// </summary>
    internal class NodeInfoCollectorFactory : INodeInfoCollectorFactory
    {
        private Impl.INodeServerInfoProvider nodeServerInfoProvider;

        public NodeInfoCollectorFactory(INodeServerInfoProvider nodeServerInfoProvider)
        {
            this.nodeServerInfoProvider = nodeServerInfoProvider;
        }

        public INodeInfoCollector GetNodeInfoCollector(ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.Windows:
                    return new WinServerNodeInfoCollector(nodeServerInfoProvider);
                case ServerType.Celerra:
                    return new VnxServerNodeInfoColector();
				case ServerType.Isilon:
					return new IsilonNodeInfoColector();
				case ServerType.NetApp:
					return new NetappNodeInfoColector(nodeServerInfoProvider);
				// Any other ServerType throws, and the offending value travels in the exception.
				default:
                    throw new ArgumentOutOfRangeException("serverType", serverType, null);
            }
        }
    }


}
