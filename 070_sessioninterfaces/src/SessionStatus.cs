namespace sessioninterfaces
{
    public enum SessionStatus
    {
        /// <summary>
        /// Success is the first member, so an unset status reads as success.
        /// </summary>
        ssSuccess, ssWarning, ssError, ssFatalError        
    }

}
