#region

using System;
using System.Diagnostics;

using Ellavan.Common.CollectorStatistics;

#endregion

namespace Ellavan.SQLA.Helper.CS.Counters {
	/// <summary>
	/// The class needed to send the UsageActivityFrame.
	/// </summary>
	public class CountersSender {
		#region Public methods

		/// <summary>
		/// Sends the current statistics to usage statistics service.
		/// </summary>
		public void Send(CounterStats stats) {
			// Any failure is traced as a warning and swallowed, so sending statistics never
			// interrupts the caller.
			try {
				var senderFactory = new StatisticsSenderToAuditCoreFactory(OnSuccessfulSend,
					OnUnsuccessfulSend, null);
				var sender = senderFactory.CreateSender();
				sender.Send(stats);
			} catch (Exception e) {
				string errorString = string.Format("Error occurred while sending statistics: {0}", e);
				Trace.TraceWarning(errorString);
			}
		}

		/// <summary>
		/// Failed sends are ignored here; the exception path above only covers errors thrown during
		/// creation or sending.
		/// </summary>
		private void OnUnsuccessfulSend(string host) {
		}

		/// <summary>
		/// The parameter carries the server reply text despite its name.
		/// </summary>
		private void OnSuccessfulSend(string errorText) {
			Trace.TraceInformation("Server reply: " + errorText);
		}

		#endregion
	}
}
