/*
 * Records a position, given as position info, against a source's info.
 */
namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IPositionSaver {
		void SavePosition(ISourceInfo sourceInfo, IPositionInfo positionInfo);
	}
}
