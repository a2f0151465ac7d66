/*
 * Static helpers used across the program: watching a shared cancel event, checking the license,
 * handling an unhandled exception by ending the process, and building event-log-backed health data
 * providers. Both cancellation overloads go through the first, which returns a live token only
 * when a shared cancel event exists.
 */
using Ellavan.Vma.Common.Logging;
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Vma.Common
{
    public static class AppCommon
    {
        #region Public Methods

        /// <summary>
        ///     Must have defer.
        /// </summary>
        public static CancellationToken WatchCancellation(bool isDataCollection,
            CancellationTokenSource cancellationSource, out CancelChecker cancelChecker)
        {
            // Starts null, so callers get a null checker whenever no cancel event is found and
            // must check it before use.
            cancelChecker = null;
            var cancelEvent = SharedEventHelper.GetCancelEvent(isDataCollection);
            if (cancelEvent != null)
            {
                // When no source is passed, a new one is created and only its token reaches the
                // caller.
                cancellationSource = cancellationSource ?? new CancellationTokenSource();
                cancelChecker = new CancelChecker(cancellationSource, cancelEvent);
                cancelChecker.StartAsync();
                return cancellationSource.Token;
            }

            // No event was found, so this token can never be cancelled and the work runs to
            // completion.
            return CancellationToken.None;
        }

        /// <summary>
        ///     Must have defer.
        /// </summary>
        public static CancellationToken WatchCancellation(bool isDataCollection, out CancelChecker cancelChecker)
        {
            return WatchCancellation(isDataCollection, null, out cancelChecker);
        }

        #endregion
        public static bool CheckLicense()
        {
            var license = new LicenseManager(Ellavan.AuditCore.ConfigServerFactory.GetInstance()).GetLicense();
            // Either flag alone fails the check, and the license type is still logged.
            if (license.IsExpired || license.IsUnavailable)
            {
                Trace.TraceInformation("Ecnrypted: the license is unavailable or expired: license type " +
                                       license.LicenseType);
                return false;
            }

            Trace.TraceInformation("the license:" + license.LicenseType);
            return true;
        }

        public static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Trace.TraceError($"Could not create application domain. Error: {args.ExceptionObject}");
            // Exit code -1 ends the whole process right after the error is traced.
            Environment.Exit(-1);
        }

        public static IHealthDataProvider GetHealthDataProvider(bool isSit, string managedObjectName, string itemId = null)
        {
            // This overload always passes false for the upload flag.
            return GetHealthDataProvider(isSit, false, managedObjectName, itemId);
        }

        public static IHealthDataProvider GetHealthDataProvider(bool isSit, bool isSitUpload, string managedObjectName = null, string itemId = null)
        {
            // The event log source and name both come from ProductInfo.
            var eventLogWrapper = new EventLogWrapper(ProductInfo.Get().EventLogSource, ProductInfo.Get().EventLogName);
            return new EventLogWriterWrapper(eventLogWrapper, isSit, isSitUpload, managedObjectName, itemId);
        }
    }
}
