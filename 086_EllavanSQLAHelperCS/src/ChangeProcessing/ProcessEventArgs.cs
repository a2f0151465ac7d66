using System;

using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing {
	/// <summary>
	/// One collected event: the notifier it came from and where its source was read to.
	/// </summary>
	public class ProcessEventArgs : EventArgs {
		public string HotifierId { get; set; }

		public ISourceInfo SourceInfo { get; set; }

		public IPositionInfo PositionInfo { get; set; }

		/// <summary>The activity record of the change read.</summary>
		public Ellavan.Common.AuditCore.AuditArchive.Interfaces.IReadOnlyActivityRecord Change { get; set; }
	}
}
