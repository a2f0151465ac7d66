/*
 * Implemented by objects that can provide their content as an audit node.
 */
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.Configuration {
	public interface IACNodeCompatible {
		IACNode GetNode();
	}
}
