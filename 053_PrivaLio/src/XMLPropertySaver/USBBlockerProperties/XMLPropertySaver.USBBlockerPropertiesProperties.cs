namespace PrivaLio.XMLPropertySaver.USBBlockerProperties
{
    /// <summary>
    /// Ordered from best to worst outcome.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Operation successful
        /// </summary>
        Success,

        /// <summary>
        /// Operation successful, but there are warnings
        /// </summary>
        Warnings,

        /// <summary>
        /// Operation failed. There are errors
        /// </summary>
        Errors
    }

    /// <summary>
    /// Names the values stored for a device blocking run; State holds one of the State values.
    /// </summary>
    public enum Properties
    {
        /// <summary>
        /// Was there any device that was blocked
        /// </summary>
        HasBlockedDevices,
        /// <summary>
        /// The result of the application work
        /// </summary>
        State,
        /// <summary>
        /// Additional info about device blocking process
        /// </summary>
        AdditionalInfo
    }
}
