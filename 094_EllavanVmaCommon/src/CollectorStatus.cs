namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The Status values StatusUpdater writes. Written from its caller; each holds its own name.
    /// </summary>
    public static class CollectorStatus
    {
        public const string RunInProgress = "RunInProgress";
        public const string Completed = "Completed";
        public const string Error = "Error";
        public const string Warning = "Warning";
    }
}
