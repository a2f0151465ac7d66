/*
 * Keeps a DmlCollectInfo record for each server through the generic CollectInfoProvider base,
 * using the file name Dml.dat. GetDefault builds the starting record from the server's Id with the
 * flag cleared. SetDmlDbExist looks up the server and sets the flag through a load, change and
 * save sequence.
 */
using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.CollectConfig
{
    public class DmlCollectInfoProvider : CollectInfoProvider<DmlCollectInfo>
    {
        public DmlCollectInfoProvider(TaskInfo taskInfo) : base(taskInfo)
        {
        }

        protected override string FileName
        {
            get { return "Dml.dat"; }
        }

        protected override DmlCollectInfo GetDefault(IServer server)
        {
            return new DmlCollectInfo {IsDbExist = false, LastTime = DateTime.MinValue, ServerName = server.Id};
        }

        public void SetDmlDbExist(string server)
        {
            var serverObj = this.GetServer(server);
            // The Unsafe load and save run inside ExecuteWithMutex, so the read, flag change and
            // write form one step for this server.
            this.ExecuteWithMutex(serverObj, () =>
            {
                var obj = this.UnsafeLoad(serverObj);
                obj.IsDbExist = true;
                this.UnsafeSave(serverObj, obj);
            });
        }
    }
}
