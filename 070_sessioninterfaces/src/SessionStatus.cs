namespace sessioninterfaces
{
    public enum SessionStatus
    {
        /// <summary>
        /// Success is the first member, so an unset status reads as success.
        /// </summary>
        ssSuccess, ssWarning, ssError, ssFatalError,
        /// <summary>
        /// The event log manager's (003): no report came back, or the source could not be reached.
        /// </summary>
        ssNoData, ssFailureUnavailableSource
    }

}
