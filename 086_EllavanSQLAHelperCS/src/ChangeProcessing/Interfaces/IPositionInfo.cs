/*
 * Supplies the string form of a position, used when saving positions.
 */
namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IPositionInfo {
		string GetPositionString();
	}
}
