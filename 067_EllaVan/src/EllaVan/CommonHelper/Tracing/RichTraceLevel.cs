namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// The rich trace level to use when filtering messages.
    /// </summary>
    public enum RichTraceLevel
    {
        /// <summary>
        /// Do not allow any messages to be written.
        /// </summary>
        Off,

        /// <summary>
        /// Allow error messages to be written.
        /// </summary>
        Error,

        /// <summary>
        /// Allow warning messages to be written.
        /// </summary>
        Warning,

        /// <summary>
        /// Allow information messages to be written.
        /// </summary>
        Info,

        /// <summary>
        /// Allow verbose messages to be written.
        /// </summary>
        Verbose,

        /// <summary>
        /// Allow debug messages to be written.
        /// </summary>
        Debug
    }
}
