/*
 * Disposes each item of a sequence, logging any exception through Trace.TraceError and moving on,
 * so one failing item does not stop the rest from being disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SCMLib.StateInTime.Library.Common.Helper
{
    public static class DisposeHelper
    {
        public static void DisposeNoThrow(IEnumerable<IDisposable> disposables)
        {
			IDisposable disposable = null;
			Exception ex = null;
			foreach (var currentDisposable in disposables)
			{
				disposable = currentDisposable;
				try
				{
					// A null item throws NullReferenceException here, which is caught and logged
					// like any other failure.
					disposable.Dispose();
				}
				catch (Exception e)
				{
					ex = e;
					Trace.TraceError(string.Format("Disposal of {0} have failed. Exception {1}",disposable,ex));
				}
			}
		}
    }
}
