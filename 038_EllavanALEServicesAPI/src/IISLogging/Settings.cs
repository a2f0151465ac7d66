namespace Ellavan.ALE.Services.API.IISLogging
{
	/// <summary>
	/// Web-server logging settings of a computer.
	/// </summary>
	public class Settings
	{
		#region Public Properties

		/// <summary>
		/// Folder of the log files, as the server names it.
		/// </summary>
		public string LogsDirectory { get; set; }

		#endregion
	}
}
