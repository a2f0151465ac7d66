/*
 * Holds three shared loggers, one each for the common, remote connection and user monitor
 * categories.
 */
namespace Ellavan.UAVR.Common
{
    using global::UAVR.Common;

    public static class TraceService
    {
        public static readonly ILogger CommonLogger = new CommonLogger("Common");
        public static readonly ILogger RemoteConnectionLogger = new CommonLogger("RemoteConnection");
        public static readonly ILogger UserMonitorLogger = new CommonLogger("UserMonitor");
    }
}
