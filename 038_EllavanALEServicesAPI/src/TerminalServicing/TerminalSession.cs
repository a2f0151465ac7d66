namespace Ellavan.ALE.Services.API.TerminalServicing
{
	using System;
	using System.Net;
	using Security;
	using Queries;

	/// <summary>
	/// Reading sessions requires impersonation.
	/// </summary>
	[RequiredImpersonation, QueryItem]
	public struct TerminalSession
	{
		#region Public Properties

		/// <summary>
		/// Session id.
		/// </summary>
		public uint SessionID { get; set; }

		/// <summary>
		/// Winstation name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Connection state.
		/// </summary>
		public ConnectionState State { get; set; }

		/// <summary>
		/// Client IP adress.
		/// </summary>
		public IPAddress ClientIPAddress { get; set; }

		/// <summary>
		/// Client machine name.
		/// </summary>
		public string ClientName { get; set; }

		/// <summary>
		/// Client user name.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Client domain name.
		/// </summary>
		public string DomainName { get; set; }

		/// <summary>
		/// The date and time when the user connected.
		/// </summary>
		public DateTime ConnectTime { get; set; }

		/// <summary>
		/// The date and time when the user logged on.
		/// </summary>
		public DateTime LoginTime { get; set; }

		/// <summary>
		/// The date and time of the most recent client input.
		/// </summary>
		public DateTime LastInputTime { get; set; }

		/// <summary>
		/// The date and time when the user disconnected.
		/// </summary>
		public DateTime DisconnectTime { get; set; }

		/// <summary>
		/// The windows station name.
		/// </summary>
		public string StationName { get; set; }

		/// <summary>
		/// Winstation protocol used.
		/// </summary>
		public ProtocolType Protocol { get; set; }

		#endregion
	}
}
