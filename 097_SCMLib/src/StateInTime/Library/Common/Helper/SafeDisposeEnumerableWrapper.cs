/*
 * Wraps a non-null sequence so that callers enumerate it only through this class's own iterator,
 * which yields each item of the target in order and never hands out the target object itself.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.StateInTime.Library.Common.Helper
{
	public class SafeDisposeEnumerableWrapper<T> : IEnumerable<T>
	{
		private readonly IEnumerable<T> target;

		public SafeDisposeEnumerableWrapper(IEnumerable<T> target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			this.target = target;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// The target is enumerated lazily and anew on each call, and disposing the returned
			// enumerator mid-loop also disposes the target's enumerator.
			foreach (T item in this.target)
			{
				yield return item;
			}
		}

        #region Implementation of IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
	}
}
