namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Defines default values for tracing settings.
    /// </summary>
    public class TracingSettingsDefaultValues
    {
        /// <summary>
        /// Default value for log size
        /// </summary>
        public const int LogSize = 300;

        /// <summary>
        /// Default value for files count
        /// </summary>
        public const int FilesCount = 10;

        /// <summary>
        /// Default value for trace all
        /// </summary>
        public static readonly RichTraceLevel Level = RichTraceLevel.Info;

        /// <summary>
        /// Default tracing settings reopen time (5 seconds).
        /// </summary>
        public const int ReopenTimeMsec = 5000;
    }
}
