using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common
{
    public static class ADSnaps_Shared_functions
    {
        /// <summary>The extension of directory dump files.</summary>
        public static string ecr_globals_DumpFileExt()
        {
            return ADSnapshot.FileExtension;
        }
    }
}
