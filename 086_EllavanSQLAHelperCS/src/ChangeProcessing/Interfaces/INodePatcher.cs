/*
 * Single-method contract that patches a whole sequence of audit nodes at once.
 */
using System.Collections.Generic;

using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface INodePatcher {
		void Patch(IEnumerable<IACNode> arNode);
	}
}
