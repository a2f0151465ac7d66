/*
 * Notifier that also exposes its own event collector and position saver.
 */
namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	public interface IEventNotifier : INotifier {
		IEventCollector GetEventCollector();

		IPositionSaver GetPositionSaver();
	}
}
