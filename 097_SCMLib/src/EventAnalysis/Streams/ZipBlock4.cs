using SCMLib.ConfServer;
using SCMLib.Impl;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Offsets and lengths of one compressed block within a file.
    /// </summary>
    internal class ZipBlock4
    {
        public int dictBlockOffset;
        public int dictLength;
        public int packedDataOffset;
        public int packedLength;
    }
}
