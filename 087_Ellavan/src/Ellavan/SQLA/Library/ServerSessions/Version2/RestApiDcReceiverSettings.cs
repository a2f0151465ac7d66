/*
 * Holds connection settings for a REST receiver, read from a configuration node. The instance
 * constructor reads the server URL, account, domain and password attributes. For any attribute
 * that is absent, it falls back to the matching value on the shared Default instance. The static
 * constructor builds Default once with all four values null, so a missing attribute yields null.
 * The instance keeps the node and disposes it in Dispose.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public partial class RestApiDcReceiverSettings : IDisposable
	{
		public static readonly RestApiDcReceiverSettings Default;

		private readonly IACNode _node;

		#region Construction
		public RestApiDcReceiverSettings(IACNode node)
		{
			_node = node;
			Load();
		}
		/// <summary>
		/// Default must be fully set before any node-backed instance loads, because Load copies its
		/// values; the static constructor runs before the first instance is created, which ensures
		/// this.
		/// </summary>
		static RestApiDcReceiverSettings()
		{
			Default = new RestApiDcReceiverSettings();
			Default.SetServerUrl(null);
			Default.SetAccount(null);
			Default.SetDomain(null);
			Default.SetPassword(null);
		}
		#endregion

		public void Dispose()
		{
			if (_node == null)
				return;

			_node.Dispose();
		}
		#region private methods
		private void Load()
		{
			IACNodeAttribute attr;

			if ((attr = _node.CheckAttribute(Constants.RestApiDcServerUrl)) != null)
				SetServerUrl(attr.GetString());
			else
				SetServerUrl(Default.ServerUrl);

			if ((attr = _node.CheckAttribute(Constants.RestApiDcAccount)) != null)
				SetAccount(attr.GetString());
			else
				SetAccount(Default.Account);

			if ((attr = _node.CheckAttribute(Constants.RestApiDcDomain)) != null)
				SetDomain(attr.GetString());
			else
				SetDomain(Default.Domain);

			if ((attr = _node.CheckAttribute(Constants.PasswordStringHandler)) != null)
				SetPassword(attr.GetString());
			else
				SetPassword(Default.Password);
		}
		#endregion

		public string ServerUrl { get; private set; }
		private void SetServerUrl(string value)
		{
			ServerUrl = value;
		}

		public string Account { get; private set; }
		private void SetAccount(string value)
		{
			Account = value;
		}

		public string Domain { get; private set; }
		private void SetDomain(string value)
		{
			Domain = value;
		}

		public string Password { get; private set; }
		private void SetPassword(string value)
		{
			Password = value;
		}
	}
}
