namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// The message of the operations the packed tables do not offer.
    /// </summary>
    internal static class Assignment
    {
        internal const string A = "The operation is not supported by this collection.";
    }
}
