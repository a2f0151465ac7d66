/*
 * Runs a delegate, times it with a Stopwatch, and passes a message with the given name and the
 * elapsed milliseconds to the log callback. The function variant stores its result through a
 * closure and reuses the action variant.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Spa.Common.Helpers
{
    public static class DiagnosticHelper
    {
        public static T ExecuteFunctionWithExecutionTimeTrace<T>(Func<T> function, string functionName, Action<string> logAction)
        {
            T functionResult = default(T);

            ExecuteActionWithExecutionTimeTrace(
                () =>
                {
                    functionResult = function(); 
                }, 
                functionName, 
                logAction);

            return functionResult;
        }

        public static void ExecuteActionWithExecutionTimeTrace(Action action, string actionName, Action<string> logAction)
        {
            var stopwatch = new Stopwatch();

            stopwatch.Start();

            try
            {
                action();
            }
            finally
            {
                // Runs in finally so the time is logged even when the action throws; the exception
                // then continues to the caller.
                stopwatch.Stop();

                logAction(string.Format("Action '{0}' has been executing for '{1}' ms", actionName, stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
