/*
 * Gives a VolumesAnalyzer for a node only when the node, its ServerData and its
 * VolumeData.VolumesMap are present and the server type provider reports the node's server as
 * Standalone. In every other case GetAnalyzer returns null, so callers must handle a null
 * analyzer.
 */
using FSCRLib.ServerAnalysis;
using FSCRLib.VolumeManagement;
using FSCRLib.Impl;

namespace FSCRLib.EventAnalysis.Paths
{
    class NodeVolumeAnalyzerProvider : INodeVolumeAnalyzerProvider
    {
        private INodeServerTypeProvider nodeServerTypeProvider;

        /// <summary>
        /// default ctor. Sets <see cref="INodeServerTypeProvider"/> to provide server types.
        /// </summary>
        /// <param name="typeProvider">Node server type provider</param>
        public NodeVolumeAnalyzerProvider(INodeServerTypeProvider typeProvider)
        {
            nodeServerTypeProvider = typeProvider;
        }
        public IVolumesAnalyzer GetAnalyzer(BaseNode node)
        {
            IVolumesAnalyzer va = null;
            VolumesMap volMap=null;
            
            if (node != null)
            {
                // VolumeData is read without its own check, so a node with ServerData but no
                // VolumeData fails here and does not return null.
                if (node.ServerData != null && node.VolumeData.VolumesMap != null)
                {
                    volMap = node.VolumeData.VolumesMap;

                    // The lookup is by server name and needs the provider given to the
                    // constructor; any type other than Standalone leaves va null.
                    if (nodeServerTypeProvider.GetServerType(node.ServerData.ServerName) == NodeServerType.Standalone)
                    {
                        va = new VolumesAnalyzer(volMap);
                    }
                }
            }

            return va;
        }
    }
}
