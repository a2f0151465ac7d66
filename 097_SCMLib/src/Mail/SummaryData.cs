namespace SCMLib.Mail
{
    /// <summary>
    /// Counts of the changes a notification mail summarises, by kind.
    /// </summary>
    internal class SummaryData
    {
        public int summaryAdded;
        public int summaryModify;
        public int summaryRemove;
        public int summaryModifyFailed;
        public int summaryRenamed;
        public int summaryMoved;
    }
}
