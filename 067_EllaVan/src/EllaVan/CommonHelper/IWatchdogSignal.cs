namespace EllaVan.CommonHelper
{
    /// <summary>
    /// This interface provide functionality to send signal in nwmanager event log.
    /// 
    /// It is currently used to notify COMMON Watchdog
    /// that a particular collector has crashed and should be restarted.
    /// </summary>
    public interface IWatchdogSignal
    {
        /// <summary>
        /// Signals to watchdog that collector is alive.
        /// </summary>
        void SignalAlive();
    }
}
