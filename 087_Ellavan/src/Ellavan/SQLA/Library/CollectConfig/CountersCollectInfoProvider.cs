/*
 * Counter-collection state adds no fields to CollectInfo and is kept in GCounters.xml for each
 * server.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.CollectConfig
{
	[Serializable]
	public class CountersCollectInfo : CollectInfo
	{
	}

	public class CountersCollectInfoProvider : CollectInfoProvider<CountersCollectInfo>
	{
		public CountersCollectInfoProvider(TaskInfo taskInfo) : base(taskInfo)
		{
		}

		protected override string FileName { get { return "GCounters.xml"; } }

		protected override CountersCollectInfo GetDefault(IServer server)
		{
			// The default has LastTime set to DateTime.MinValue, earlier than any real time, and
			// uses the server's Id as its name.
			var result = new CountersCollectInfo { LastTime = DateTime.MinValue };
			result.ServerName = server.Id;
			return result;
		}
	}
}
