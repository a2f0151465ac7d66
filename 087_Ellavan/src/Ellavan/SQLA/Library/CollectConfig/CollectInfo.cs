/*
 * Serializable pair of server name and last time, the base record that CollectInfoProvider reads
 * and writes as XML.
 */
using System;

namespace Ellavan.SQLA.Library.CollectConfig
{
	[Serializable]
	public class CollectInfo
	{
		private string _serverName;
		private DateTime _lastTime;

		public string ServerName { get { return _serverName; } set { _serverName = value; } }
		public DateTime LastTime { get { return _lastTime; } set { _lastTime = value; } }
	}
}
