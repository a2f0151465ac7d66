namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// Texts, column names and query texts of the snapshot and history collection.
    /// </summary>
    internal static class CommonResources
    {
        internal const string STR_ERROR_STOP_TRACE = "Cannot read the trace information: {0}";
        internal const string STR_USER_CANCELLED_EXCEPTION = "Collection cancelled for server {0}";
        internal const string STR_PROCESSING_ERROR = "Processing error: {0}";
        internal const string STR_ERROR_EXCLAMATION = "Error! ";
        internal const string STR_ERROR_CAN_NOT_SAVE_ERROR_INFORMATION = "Cannot save the error information: {0}";
        internal const string STR_ERROR_LOG_CLOSE_ERROR = "Cannot close the error log: {0}";
        internal const string STR_WAIT_HANDLE_IS_CLOSED__WAIT_HANDLE_IS_INVALID__LAST_WIN32_ERROR____EXCEPTION_ = "Wait handle is closed: {0}, wait handle is invalid: {1}, last Win32 error: {2}, exception: {3}";
        internal const string STR_ERROR_FORMAT_ENUMERATE_SERVER_DML_TRIGGERS = "{0} {1}";
        internal const string STR_ERR_PROC = "Error: {0}";
        internal const string STR_PATH_TO_LOG_NOT_FOUND = "Path to log not found";
        internal const string STR_PATH_TO_LOG_NOT_FOUND_TEMPLATE = "Path to log not found: {0}";
        internal const string STR_ERROR_PARSING_TRACE_50 = "Trace version";
        internal const string ERR_MAIN = "Error: {0}";
        internal const string STR_AUDIT_TRACE_DISABLE = "The audit trace is disabled on server {0}";
        internal const string Tracename = "TraceName";
        internal const string Tracefiltername = "TraceFilterName";
        internal const string SelectGETUTCDATEAsDateutsGETDATEAsDate = "SELECT GETUTCDATE() AS Dateuts, GETDATE() AS Date";
    }
}
