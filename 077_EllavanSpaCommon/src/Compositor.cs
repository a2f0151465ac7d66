/*
 * Base for types that apply one call to each component of a fixed array. Every component is
 * visited even after failures, and all caught exceptions are then thrown together as one
 * AggregateException.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
	public abstract class Compositor<T>
	{
		private readonly T[] components;

		public Compositor(T[] components)
		{
			this.components = Throw.IfNullElseReturn(components, "components");
		}

		protected void ExecuteActionForAllComponents(Action<T> action)
		{
			List<Exception> exceptions = new List<Exception>();
			foreach (var component in components)
			{
				try
				{
					action(component);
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

		protected List<R> ExecuteFunctionForAllComponents<R>(Func<T, R> function)
		{
			List<R> result = new List<R>();
			List<Exception> exceptions = new List<Exception>();
			foreach (var component in components)
			{
				try
				{
					// Results are added only for components that succeed, but the list is returned
					// only when none failed. On success it therefore holds one result per
					// component, in array order.
					result.Add(function(component));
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
			return result;
		}
	}
}
