/*
 * Same per-server persistence as the DML provider, but for HistoryCollectInfo records in
 * History.dat with no extra flag.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.CollectConfig
{
    public class HistoryCollectInfoProvider : CollectInfoProvider<HistoryCollectInfo>
    {
        public HistoryCollectInfoProvider(TaskInfo taskInfo) : base(taskInfo)
        {
        }

        protected override string FileName
        {
            get { return "History.dat"; }
        }

        protected override HistoryCollectInfo GetDefault(IServer server)
        {
            // DateTime.MinValue is earlier than any real timestamp, so a fresh record's LastTime
            // never looks newer than an actual collection time.
            return new HistoryCollectInfo {LastTime = DateTime.MinValue, ServerName = server.Id};
        }
    }
}
