using System;

namespace EventCommonLib.ErrorProcessing
{
	/// <summary>
	/// The table that ErrorManager fills with one row per collector error (date, server, event log, message).
	/// </summary>
	internal static class ReportMarkup
	{
		internal static String ErrorsTableStart()
		{
			return "<table class=\"errors\"><tr><th>Date</th><th>Server</th><th>Event Log</th><th>Message</th></tr>";
		}

		internal static String ErrorsTableEnd()
		{
			return "</table>";
		}
	}
}
