namespace Ellavan.Common.DataPathResolver
{
    ///<Summary>
    /// Provides the family of well-known data pathes.
    ///</Summary>
    public static class WellKnownDataPath
    {
        private static readonly string _logs = @"Logs\";

        private static readonly string _shortTerm = @"ShortTermArchive\";

        ///<Summary>
        /// Gets the special path for logs.
        ///</Summary>
        public static string Logs
        {
            get
            { 
                return _logs;
            }
        }

        ///<Summary>
        /// Gets the special path for Short-term archive.
        ///</Summary>
        public static string ShortTerm
        {
            get
            { 
                return _shortTerm; 
            }
        }
    }
}
