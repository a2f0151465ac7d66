namespace PrivaLio.WizardFramework
{
    /// <summary>
    /// Navigation buttons types
    /// </summary>
    public enum NavButtonType
    {
        /// <summary>
        /// Previous button
        /// </summary>
        Previous,
        /// <summary>
        /// Next button
        /// </summary>
        Next,
        /// <summary>
        /// Finish button
        /// </summary>
        Finish,
        /// <summary>
        /// Cancel button
        /// </summary>
        Cancel
    }
}
