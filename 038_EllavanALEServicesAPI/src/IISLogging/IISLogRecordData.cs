namespace Ellavan.ALE.Services.API.IISLogging
{
	/// <summary>
	/// One line of a web-server log, each field as written in the log.
	/// </summary>
	public class IISLogRecordData
	{
		#region Public Properties

		public string TimeStampString { get; set; }

		public string ClientIPAddress { get; set; }

		public string Method { get; set; }

		public string UriStem { get; set; }

		public string UriQuery { get; set; }

		public string UserName { get; set; }

		public string UserAgent { get; set; }

		public string Status { get; set; }

		#endregion
	}
}
