/// <summary>
/// Text hook of the rolling trace listener's WriteLine.
/// </summary>
internal static class TraceTextFormatter
{
    /// <summary>
    /// Hands the line on as it is.
    /// </summary>
    internal static string InnerLogLeaksTest(string message)
    {
        return message;
    }
}
