using System;
using System.Collections;
using System.Collections.Generic;

using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.NodeHelpers {
	/// <summary>
	///     Class represents a base class for IACNode enumerating.
	/// </summary>
	/// <typeparam name="T">Type of the items created from each IACNode</typeparam>
	public class NodeEnumerator<T> : IEnumerator<T> {
		/// <summary>
		/// Items are produced lazily; each read of Current calls the creation policy again and
		/// yields a new object.
		/// </summary>
		private readonly IEnumerator<IACNode> curEnumerator;
		private readonly Func<IACNode, T> creationPolicy;

		public NodeEnumerator(IEnumerator<IACNode> enumerator, Func<IACNode, T> creationPolicy) {
			curEnumerator = enumerator;
			this.creationPolicy = creationPolicy;
		}

		public T Current => creationPolicy(curEnumerator.Current);

		/// <summary>
		/// The wrapped enumerator is not disposed here; its owner keeps that responsibility.
		/// </summary>
		public void Dispose() {
		}

		object IEnumerator.Current => Current;

		public bool MoveNext() {
			return curEnumerator.MoveNext();
		}

		public void Reset() {
			curEnumerator.Reset();
		}
	}
}
