namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Receives an error a data provider met on a record (its message, Win32 or hashed code, the
    /// record and the provider's name); true asks the provider to trace it too.
    /// </summary>
    public delegate bool ErrorHandler(string message, int errorCode, RecordBuilder recordBuilder, string errSource);
}
