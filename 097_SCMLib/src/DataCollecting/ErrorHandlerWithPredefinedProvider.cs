namespace SCMLib.DataCollecting
{
    /// <summary>
    /// An ErrorHandler whose record and provider are already bound; true asks the caller to trace
    /// the error too.
    /// </summary>
    public delegate bool ErrorHandlerWithPredefinedProvider(string message, int errorCode);
}
