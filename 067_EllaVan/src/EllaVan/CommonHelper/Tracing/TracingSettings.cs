namespace EllaVan.CommonHelper.Tracing
{
    using System.Xml.Serialization;
    using IO;

    /// <summary>
    /// Provides settings for tracing.
    /// </summary>
    public class TracingSettings
    {
        /// <summary>
        /// Gets or sets log size limit
        /// </summary>
        public int LogSize { get; set; }

        /// <summary>
        /// Gets or sets files count limit
        /// </summary>
        public int FilesCount { get; set; }

        /// <summary>
        /// Gets or sets trace all
        /// </summary>
        public RichTraceLevel Level { get; set; }

        /// <summary>
        /// Gets or sets reopen time.
        /// </summary>
        public int ReopenTimeMsec { get; set; }
    }
}
