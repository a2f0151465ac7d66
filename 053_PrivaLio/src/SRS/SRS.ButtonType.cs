namespace PrivaLio.SRS
{
    /// <summary>
    /// Cancel is first, so it is the default value.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// Displays Cancel button
        /// </summary>
        Cancel,
        /// <summary>
        /// Displays Close button
        /// </summary>
        Close
    }
}
