namespace Ellavan.ALE.Infrastructure.API.Logging
{
    public static class Constants
    {
        /// <summary>
        /// File that ErrorReporter appends unhandled exceptions to.
        /// </summary>
        public const string LogFileName = "ErrorReport.log";
    }
}
