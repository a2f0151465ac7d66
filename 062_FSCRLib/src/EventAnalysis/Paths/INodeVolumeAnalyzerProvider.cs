/*
 * Supplies the volumes analyzer to use for a given node.
 */
using FSCRLib.ServerAnalysis;
using FSCRLib.VolumeManagement;

namespace FSCRLib.EventAnalysis.Paths
{
    public interface INodeVolumeAnalyzerProvider
    {
        IVolumesAnalyzer GetAnalyzer(BaseNode node);
    }
}
