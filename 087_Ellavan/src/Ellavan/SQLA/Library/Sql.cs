namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// Parts of the trace log paths in the engine's trace scripts: a member of an availability group
    /// writes its trace below a folder named after the group.
    /// </summary>
    public static class Sql
    {
        public const string targetPathStart = @"\EllavanTrace\";
        public const string targetPathDefault = @"\Log\EllavanTrace\";
        public const string targetPathDefaultOld = @"\LOG\EllavanTrace\";
        public const string logPathDefaultStart = @"\EllavanTrace\";
        public const string logPathDefaultForAg = @"\Log\EllavanTrace\";
        public const string logPathDefaultForAgOld = @"\LOG\EllavanTrace\";
        public const string pathSuffix = @"\";
    }

    /// <summary>
    /// Script files shipped beside the engine.
    /// </summary>
    public static class Queries
    {
        public const string FILE_TRACE_ELLAVAN_START = "EllavanTraceStart.sql";
    }
}
