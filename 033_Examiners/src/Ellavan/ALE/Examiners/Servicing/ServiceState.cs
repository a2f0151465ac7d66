namespace Ellavan.ALE.Examiners.Servicing
{
    /// <summary>
    /// Specifies the possible state of a service.
    /// </summary>
    public enum ServiceState : int
    {
        /// <summary>
        /// The service is not running.
        /// </summary>
        Stopped = 0x00000001,

        /// <summary>
        /// The service is starting.
        /// </summary>
        StartPending = 0x00000002,


        /// <summary>
        /// The service is stopping.
        /// </summary>
        Stop_Pending = 0x00000003,

        /// <summary>
        /// The service is running.
        /// </summary>
        Running = 0x00000004,

        /// <summary>
        /// The service is resuming.
        /// </summary>
        ContinuePending = 0x00000005,

        /// <summary>
        /// The service is pausing.
        /// </summary>
        PausePending = 0x00000006,


        /// <summary>
        /// The service is paused.
        /// </summary>
        Paused = 0x00000007,
    }
}
