namespace PrivaLio
{
    /// <summary>
    /// Names and texts of the trace files and of the system information TraceHelper writes at their
    /// top.
    /// </summary>
    internal static class Global
    {
        internal const string STR_LOG_DIR = "Logs";
        internal const string STR_LOG_DIR_ROOT = "%ProgramData%";
        internal const string STR_PROGDATA_DIR = @"Ellavan\Logs";
        internal const string STR_LOG_EXT = ".log";
        internal const string STR_BAK_EXT = ".bak";
        internal const string STR_REGKEY = @"SOFTWARE\Ellavan";
        internal const string STR_REGAPPLOGLIMIT = "TraceLogLimitMB";

        internal const string STR_INFO_BEGIN = "OS: ";
        internal const string STR_INFO_MACHINE = "; Machine: ";
        internal const string STR_INFO_DOMAIN = "; Domain: ";
        internal const string STR_INFO_USER = "; User: ";
        internal const string STR_INFO_INTERACTIVE = "; Interactive: ";
        internal const string STR_INFO_CPUS = "; CPUs: ";
        internal const string STR_INFO_CLR = "; CLR: ";
        internal const string STR_INFO_TIMEZONE = "; Time zone: ";
        internal const string STR_INFO_DST = "; Daylight saving time: ";
        internal const string STR_INFO_DOTNET = ".NET Framework: ";
        internal const string STR_INFO_VERSION = "Version: ";
        internal const string STR_INFO_LASTSEPARATOR = ", ";
        internal const string STR_INFO_BITEND32 = "32-bit";
        internal const string STR_INFO_BITEND64 = "64-bit";

        internal const string STR_ERROR = "Error";
        internal const string STR_ERROR_GET_OS = "Failed to get the operating system version: ";
        internal const string STR_ERR_UNHANDLED = "An unexpected error occurred: {1}";
        internal const string STR_ERR_UNHANDLED_TRACE_FILE = "See the trace files in {0} for details.";
        internal const string STR_ERR_UNHANDLED_RESTART = "An unexpected error occurred: {0}";
        internal const string STR_ERR_UNHANDLED_RESTART_ADDED = "Restart the application.";
    }
}
