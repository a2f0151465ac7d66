using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Outcome of a collection run as flags: the levels the run reached (Success, Warning, Error,
    /// Cancelled). DataProviderMask marks a result that the health data provider has not set.
    /// Written from its callers (EnumHelper, LoggingHelper, StatusUpdater, the e-mail providers, the
    /// Vma host: a critical scope, an unknown or interrupted worker, an expired licence).
    /// </summary>
    [Flags]
    public enum CollectResult
    {
        None = 0,
        Success = 1,
        Warning = 2,
        Error = 4,
        Cancelled = 8,
        Critical = 0x10,
        Unknown = 0x20,
        Interrupted = 0x40,
        LicenseExpired = 0x80,
        // The VMware collector's (016) own outcomes: busy or cancelled, no initial snapshot yet, a
        // failure (an error with warnings, which the host retries with an older API), a failure
        // already reported in the health log, an API mismatch that no retry mends.
        MutexFailure = 0x200,
        NoInitSnapshot = 0x400,
        FailureWithWarnings = Error | Warning,
        FailureReportedToUI = 0x800,
        FailureWithNoRetryRequired = 0x1000,
        ErrorsAndWarnings = Error | Warning,
        All = Success | Warning | Error | Cancelled,
        DataProviderMask = 0x100
    }
}
