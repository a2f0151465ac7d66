namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces {
	/// <summary>
	/// The identifier is expected to be one of the NotifierId constants.
	/// </summary>
	public interface INotifier {
		/// <summary> Notifier identifier. </summary>
		string NotifierId { get; }

		void Run();
	}
}
