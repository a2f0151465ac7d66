namespace sessioninterfaces
{
    /// <summary>
    /// The values are out of order, with espIUT at 50 listed after espSQLCR at 60.
    /// </summary>
    public enum eSessionProvider
    {
        /// <summary>
        /// Zero is the default, so a provider that was never assigned reads as undefined.
        /// </summary>
        undefined = 0,
        espADCR = 10,
        espGPCR = 20,
        espECR = 30,
        espFSCR = 40,
        espSQLCR = 60,
        espIUT = 50,
        espEventManager = 70,
        espPen = 80,
        espVMI3 = 90,
        espSCM = 100,
        espSPCR = 110,
        espUB = 120,
        // Kinds of the event log manager's session stores and its export progress variable (003).
        CPReports = 130,
        tpSessionsManDirectory = 140,
        PBAR_EXPORT_EVT = 150
    }
}
