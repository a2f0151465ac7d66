namespace sessioninterfaces
{
    public enum ReportType
    {
        /// <summary>
        /// The order sets each member's implicit value, so add new members only at the end.
        /// </summary>
        Changes, FailtureChanges, Access,
        Failed, AccessFailed, ChangesAll, None
    }
}
