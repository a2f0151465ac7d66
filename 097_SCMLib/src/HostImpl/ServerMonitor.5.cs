using System;

namespace SCMLib.HostImpl
{
    public partial class ServerMonitor
    {
        protected override void ThreadImpl()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
