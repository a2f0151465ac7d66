namespace Ellavan.PEA.Library.Extensions
{
    /// <summary>
    /// Thresholds for TraceByLevel: a message shows when Program.TraceLevel is above its level.
    /// </summary>
    public static class TraceLevel
    {
        public const int Minimal = 0;
        public const int Info = 1;
        public const int Detailed = 2;
        public const int Verbose = 3;
        public const int DataDump = 4;
    }
}
