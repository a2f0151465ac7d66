/*
 * Runs an action and retries it after failures, waiting between attempts according to a
 * precomputed schedule of timeouts. The public entry points build either an evenly split schedule
 * or a growing one, together with a predicate that decides which exceptions may be retried, and
 * pass both to one shared loop. The loop allows one failed attempt per schedule entry, waiting
 * that entry's time unless the cancellation handle is signaled first. It then makes one final
 * attempt whose exception is not caught.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.WSA.Common;

namespace SCMLib.StateInTime.Library.Common.Retry
{
    public static class RetryHelper
    {
        /// <summary>
        /// Splits the total into equal waits of periodTimeoutMs plus any remainder;
        /// exceptionsToRetry limits retries to those exact exception types.
        /// </summary>
        public static void ExecuteWithPeriodicRetryOnException(
            Action action,
            string actionName,
            int periodTimeoutMs,
            int totalTimeoutMs,
            ICancellationToken cancellationToken,
            Type[] exceptionsToRetry = null)
        {
            ExecuteRetryAction(
                action,
                actionName,
                GetTimeoutsForPeriodicRetry(periodTimeoutMs, totalTimeoutMs),
                ex => CanRetry(ex, exceptionsToRetry),
                cancellationToken);
        }

        public static void ExecuteWithMultiplyingRetryTimeoutOnException(
            Action action,
            string actionName,
            MultiplyingRetrySettings retrySettings,
            ICancellationToken cancellationToken,
            Type[] exceptionsToRetry = null)
        {
            ExecuteRetryAction(
                action,
                actionName,
                GetTimeoutsForMultiplyingRetry(retrySettings.InitialTimeout, retrySettings.TotalTimeout, retrySettings.TimeoutMultiplier),
                ex => CanRetry(ex, exceptionsToRetry),
                cancellationToken
                );
        }

        /// <summary>
        /// The caller's predicate decides retries directly; a null predicate retries every
        /// exception.
        /// </summary>
        public static void ExecuteWithMultiplyingRetryTimeoutOnException(
            Action action,
            Func<Exception, bool> checkRetryFunction,
            string actionName,
            MultiplyingRetrySettings retrySettings,
            ICancellationToken cancellationToken)
        {
            ExecuteRetryAction(
                action,
                actionName,
                GetTimeoutsForMultiplyingRetry(retrySettings.InitialTimeout, retrySettings.TotalTimeout, retrySettings.TimeoutMultiplier),
                checkRetryFunction,
                cancellationToken
            );
        }

        private static void ExecuteRetryAction(
            Action action,
            string actionName,
            int[] timeouts,
            Func<Exception, bool> retryFunction,
            ICancellationToken cancellationToken)
        {
            Exception exception = null;
            // With N schedule entries the action runs up to N+1 times: one per entry here, then
            // the final call below.
            for (int i = 0; i < timeouts.Length; i++)
            {
                // Checked before each attempt in the loop, so a cancel signaled during a wait
                // stops further attempts in the loop.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    // A null predicate retries everything; an exception the predicate rejects is
                    // rethrown at once with its stack trace intact.
                    if (retryFunction != null && !retryFunction(exception))
                        throw;

                    var message = string.Format("Failed '{0}' action. An exception occurred during execution: '{1}'", actionName, exception);
                    Trace.TraceError(message);
                    Trace.TraceInformation(string.Format("Retry #{0} of {1} after {2} ms", i + 1, timeouts.Length, timeouts[i]));
                    // WaitAny returns early when the cancellation handle is signaled, so the next
                    // loop check can throw without waiting out the full timeout.
                    WaitHandle.WaitAny(new[] { cancellationToken.WaitHandle }, timeouts[i]);
                }
            }

            // Final attempt once the schedule is spent; with an empty schedule this is the only
            // attempt, and any exception it throws reaches the caller.
            action();
        }

        private static bool CanRetry(
            Exception exception,
            Type[] allowedExceptionTypes
        )
        {
            // A null list allows every exception; matching is by exact type, so subclasses of a
            // listed type are not retried.
            return allowedExceptionTypes == null ||
                allowedExceptionTypes.Contains(exception.GetType());
        }

        private static int[] GetTimeoutsForPeriodicRetry(int periodTimeoutMs, int totalTimeoutMs)
        {
            if (periodTimeoutMs <= 0)
                throw new ArgumentException("periodTimeout value must be greater 0");

            // Example: period 300 and total 1000 give 300, 300, 300, then the remainder 100. A
            // total of 0 gives an empty schedule and thus a single attempt.
            var timeouts = Enumerable.Repeat(periodTimeoutMs, totalTimeoutMs/periodTimeoutMs).ToList();
            if (totalTimeoutMs%periodTimeoutMs != 0)
                timeouts.Add(totalTimeoutMs%periodTimeoutMs);

            return timeouts.ToArray();
        }

        private static int[] GetTimeoutsForMultiplyingRetry(
            int initialTimeout,
            int totalTimeout,
            double timeoutMultiplier
        )
        {
            if (initialTimeout <= 0)
                throw new ArgumentException("initialTimeout value must be greater 0");
            if (timeoutMultiplier <= 0)
                throw new ArgumentException("timeoutMultiplier value must be greater 0");

            int currentTimeout = initialTimeout;
            var timeouts = new System.Collections.Generic.List<int>();
            // Each step takes the current wait from the remaining total, then multiplies it and
            // truncates to int. Example: initial 100, total 1000, multiplier 2 give 100, 200 and
            // 400, leaving 300, which is less than the next wait of 800.
            while (totalTimeout - currentTimeout >= 0)
            {
                timeouts.Add(currentTimeout);
                totalTimeout -= currentTimeout;
                currentTimeout = (int)(currentTimeout * timeoutMultiplier);
            }
            // The leftover becomes one last shorter wait, so with a non-negative total the waits
            // add up to exactly the total (300 in the example).
            if (totalTimeout > 0)
                timeouts.Add(totalTimeout);

            return timeouts.ToArray();
        }
    }
}
