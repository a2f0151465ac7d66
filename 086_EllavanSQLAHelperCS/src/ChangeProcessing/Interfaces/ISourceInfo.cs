/*
 * Supplies the string form of a source that positions are saved against.
 */
namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface ISourceInfo {
		string GetSourceString();
	}
}
