namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Names of files the collector leaves in a task's data folder: the SIT run's session ids (and
    /// snapshot errors), which the next regular run reads and deletes. Written from its caller (016).
    /// </summary>
    public static class FileNames
    {
        public const string SynchSessionSitSessionIdsFile = "SitSessionIds.txt";
    }
}
