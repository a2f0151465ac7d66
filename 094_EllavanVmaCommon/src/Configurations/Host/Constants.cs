namespace Ellavan.Vma.Common.Configurations.Host
{
    /// <summary>
    ///     The constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        ///     The map file.
        /// </summary>
        public static class MapFile
        {
            /// <summary>
            ///     The file name.
            /// </summary>
            public static readonly string FileName = "Ellavan.Host.map";

            /// <summary>
            ///     The mutex name.
            /// </summary>
            public static readonly string MutexName = @"Global\E18BE785B44A4FC5BE3ACE62AD2235EF";
        }
    }
}
