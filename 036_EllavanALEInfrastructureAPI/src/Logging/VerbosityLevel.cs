namespace Ellavan.ALE.Infrastructure.API.Logging
{
    /// <summary>
    /// Level of verbosity for logging.
    /// </summary>
    public enum VerbosityLevel
    {
        /// <summary>
        /// Log all data to output.
        /// </summary>
        Debug = 5,

        /// <summary>
        /// Shows current state of AD Change Reporter.
        /// </summary>
        Info = 4,

        /// <summary>
        /// Shows warnings, git errors and fatal errors to output.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Shows only fatal and git errors to output.
        /// </summary>
        Error = 2,

        /// <summary>
        /// Prints only fatal errors.
        /// </summary>
        Fatal = 1,

        /// <summary>
        /// Disables displaying all information messages.
        /// </summary>
        Disabled = 0
    }
}
