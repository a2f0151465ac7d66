namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Trace texts shared by the collectors; written from their callers (016), format argument 0 is the error.
    /// </summary>
    public static class CommonMessages
    {
        public const string UsageStatisticsSendError = "Usage statistics could not be sent: {0}";
    }

    public static class ErrorMessages
    {
        public const string SnapshotCreationErrorTrace = "Snapshot creation failed: {0}";

        public const string SnapCollectionCleaningError = "Cleaning the snapshot collection failed: {0}";
    }
}
