namespace Ellavan.ALE.Examiners.Servicing
{
    /// <summary>
    /// Specifies when to start a service.
    /// </summary>
    public enum StartType : int
    {
        /// <summary>
        /// A device driver started by the system loader. This value is valid only for driver services.
        /// </summary>
        BootStart = 0x00000000,


        /// <summary>
        /// A device driver started by the IoInitSystem function. This value is valid only for driver services.
        /// </summary>
        SystemStart = 0x00000001,


        /// <summary>
        /// A service to be started automatically by the service control manager
        /// during system startup.
        /// </summary>
        AutoStart = 0x00000002,


        /// <summary>
        /// A service to be started by the service control manager when a
        /// process calls the StartService function.
        /// </summary>
        DemandStart = 0x00000003,


        /// <summary>
        /// A service that cannot be started. Attempts to start the service result
        /// in the error code ERROR_SERVICE_DISABLED.
        /// </summary>
        Disabled = 0x00000004
    }
}
