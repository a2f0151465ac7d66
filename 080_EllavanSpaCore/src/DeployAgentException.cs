namespace Ellavan.Spa.Core
{
    using System;

    /// <summary>
    ///     Generic exception that throwed on Deploy Agent problems.
    /// </summary>
    public class DeployAgentException : Exception
    {
        public DeployAgentException(int exitCode)
            : this(exitCode, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The agent deployment ended with code {0}.", exitCode))
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeployAgentException" /> class with the specified error code
        ///     and the specified message.
        /// </summary>
        /// <param name="exitCode">
        ///     The error code.
        /// </param>
        /// <param name="message">
        ///     The message that describes the error.
        /// </param>
        public DeployAgentException(int exitCode, string message) : base(message)
        {
            // The exit code is stored apart from the message so callers can read it as a numeric
            // result.
            ExitCode = exitCode;
        }

        /// <summary>
        ///     Gets or sets the error code.
        /// </summary>
        public int ExitCode { get; set; }
    }
}
