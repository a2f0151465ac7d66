/*
 * Adds the event log name to an error, so its text says which server and log the failure came
 * from.
 */
using System;

namespace EventCommonLib.ErrorProcessing
{
	public class CollectorError : Error
	{
		public String EventLog = String.Empty;

		public CollectorError()
		{
		}

		public override Int32 GetHashCode()
		{
			return base.GetHashCode() & Server.GetHashCode() & EventLog.GetHashCode();
		}

		public override String ToString()
		{
			return String.Format("Error occurred on server {0} during analyzing {1}: {2} ({3})", Server, EventLog, Message, Code);
		}
	}
}
