namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>
    /// The event change processor's trace texts and its local storage names.
    /// </summary>
    public static class EventProcessorSrings
    {
        public const string RegisterActivityRecordsCounterCategoryName = "Register activity records";
        public const string tempFilePath = "events";
        public const string tempFileExtension = ".nodes";
        public const string dataStoragePath = "EventNodes";

        public const string InitStarted = "Event processing initializing";
        public const string InitFinished = "Event processing initialized";
        public const string InitAddingNotifierFormat = "Event processing: notifier added ";
        public const string InitErrorFormat = "Event processing initialization failed: {0}";
        public const string StartProcessingStarted = "Event processing starting";
        public const string StartProcessingFinished = "Event processing started";
        public const string StartProcessingLoop = "Event processing loop started";
        public const string StopLoopFinished = "Event processing loop stopped";
        public const string EventAddedToStorageFormat = "{0} events added to the storage";
        public const string SwitchingToNewNoodeStorageFormat = "Switching to a new node storage after {0} events";
        public const string EventProcessingErrorFormat = "Processing an event of {0} at {1} failed: {2}";
        public const string EventPostingErrorFormat = "Posting event {0} for notification failed: {1}";
        public const string ProcessOfflineStoragesFormat = "Processing {0} stored node storages";
        public const string ProcessOfflineStoragesErrorFormat = "Processing stored node storages failed: {0}";
        public const string ProcessEventsErrorFormat = "Processing events failed: {0}";
        public const string ProcessStorageErrorFormat = "Processing a node storage failed: {0}";
        public const string NodeStorageProcessDeletedFormat = "Node storage processed and deleted: {0}";
        public const string NodeStorageProcessingErrorFormat = "Processing a node storage failed: {0}";
        public const string ProcessNodeStorageStarted = "Node storage processing started";
        public const string ProcessNodeStorageCompleted = "Node storage processing completed";
        public const string DataCollecterErrorFormat = "Reading {0} failed: {1}";
        public const string DataCollectorHasWarningsPrefix = "Reading ";
        public const string DataCollectorHasWarningsSuffix = " ended with warnings: ";
        public const string DataCollectorHasCollectedPrefix = "Read ";
        public const string DataCollectorHasCollectedSpliter = " up to ";
        public const string UnableToSavePositionForSourceFormat = "Saving position {1} of {0} failed: {2}";
        public const string CompleteCollectFormat = "Collection completed for ";
    }
}
