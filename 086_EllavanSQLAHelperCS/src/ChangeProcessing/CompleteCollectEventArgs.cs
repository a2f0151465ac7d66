using System;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing {
	/// <summary>
	/// Raised once when a notifier's collector has finished.
	/// </summary>
	public class CompleteCollectEventArgs : EventArgs {
		public string NotifierId { get; set; }

		/// <summary>How reading each source ended.</summary>
		public System.Collections.Generic.IEnumerable<Common.SourceCollectResult> CollectResults { get; set; }
	}
}
