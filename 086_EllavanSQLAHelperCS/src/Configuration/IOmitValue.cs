/*
 * Exposes the application, who and workstation strings of an omit value.
 */
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;

namespace Ellavan.SQLA.Helper.CS.Configuration {
	public interface IOmitValue {
		string Application { get; }
		string Who { get; }
		string Workstation { get; }
	}
}
