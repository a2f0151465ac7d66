/*
 * Runs a delegate under a Stopwatch and passes a message with the elapsed whole milliseconds to a
 * log action, which defaults to Trace.TraceInformation. The define keeps those conditional Trace
 * calls compiled in. The function overloads capture the return value through the closure.
 */
#define TRACE

using System;
using System.Diagnostics;

namespace Ellavan.Spa.Common
{
	public static class Diagnostic
	{
		public static T ExecuteFunctionTracingExecutionTime<T>(Func<T> function, string functionName)
		{
			T result = default(T);
			ExecuteActionTracingExecutionTime(() => { result = function(); }, functionName);
			return result;
		}

		public static T ExecuteFunctionTracingExecutionTime<T>(Func<T> function, string functionName, Action<string> logAction)
		{
			T result = default(T);
			ExecuteActionTracingExecutionTime(() => { result = function(); }, functionName, logAction);
			return result;
		}

		public static void ExecuteActionTracingExecutionTime(Action action, string actionName)
		{
			ExecuteActionTracingExecutionTime(action, actionName, s => Trace.TraceInformation(s));
		}

		public static void ExecuteActionTracingExecutionTime(Action action, string actionName, Action<string> logAction)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// If the delegate throws, the exception propagates and no timing is logged.
			action();
			stopwatch.Stop();
			logAction($"Action '{actionName}' executed for '{stopwatch.ElapsedMilliseconds}' ms");
		}
	}
}
