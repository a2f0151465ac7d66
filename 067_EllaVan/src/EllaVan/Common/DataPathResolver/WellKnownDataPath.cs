namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Container for well known paths.
    /// </summary>
    public static class WellKnownDataPath
    {
        /// <summary>
        /// Folder names are relative, meant to go through ResolveDataPath rather than be used
        /// alone.
        /// </summary>
        private static readonly string LogsFolderName = @"Logs";
        /// <summary>
        /// Callers get these names through the read-only properties below.
        /// </summary>
        private static readonly string ShortTermFolderName = @"ShortTerm";

        /// <summary>
        /// Logs sub folder within DSP common root.
        /// </summary>
        public static string Logs => WellKnownDataPath.LogsFolderName;

        /// <summary>
        /// ShortTerm sub folder within DSP common root.
        /// </summary>
        public static string ShortTerm => WellKnownDataPath.ShortTermFolderName;

        /// <summary>
        /// Folder that a relative configured base path is placed under; expanded by the caller.
        /// </summary>
        public static string ProgramFiles => @"%ProgramFiles%";
    }
}
