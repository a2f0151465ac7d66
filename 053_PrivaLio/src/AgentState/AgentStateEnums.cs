namespace PrivaLio.AgentState
{
    /// <summary>
    /// The identifying values of a USB device.
    /// </summary>
    public enum BWDevParam
    {
        VendorID,
        ProductID,
        DeviceID
    }

    /// <summary>
    /// State of the USB blocker agent.
    /// </summary>
    public enum USBAgentStateEnum
    {
    }

    /// <summary>
    /// Whether Windows Update is running on the agent's machine.
    /// </summary>
    public enum WURunningEnum
    {
        Unknown
    }
}
