using System;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing {
	/// <summary>
	/// Raised once when a notifier's collector has finished.
	/// </summary>
	public class CompleteCollectEventArgs : EventArgs {
		public string NotifierId { get; set; }
	}
}
