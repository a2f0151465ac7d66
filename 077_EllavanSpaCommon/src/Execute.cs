/*
 * Runs each action in order, continuing past failures, then throws one AggregateException holding
 * every caught exception. If nothing failed, it returns normally.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
	public static class Execute
	{
		public static void AllThrowingAggregatedException(params Action[] actions)
		{
			// The cast selects the IEnumerable overload instead of recursing into this one.
			AllThrowingAggregatedException((IEnumerable<Action>) actions);
		}

		public static void AllThrowingAggregatedException(IEnumerable<Action> actions)
		{
			List<Exception> exceptions = new List<Exception>();
			foreach (var action in actions)
			{
				try
				{
					action.Invoke();
				}
				catch (Exception exception)
				{
					exceptions.Add(exception);
				}
			}
			if (exceptions.Count > 0)
			{
				throw new AggregateException(exceptions);
			}
		}
	}
}
