using System;
using System.Collections.Generic;
using System.Threading;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Moves a plan's data from the earlier (Acrux) layout on its own thread; WaitHandle is set
    /// once the move has ended.
    /// </summary>
    public abstract class AcruxDataMoveThread : ThreadWrapper, IDisposable
    {
        private readonly ManualResetEvent moved = new ManualResetEvent(false);

        public WaitHandle WaitHandle => moved;

        protected abstract void MoveData();

        protected override void ThreadImpl()
        {
            try
            {
                MoveData();
            }
            finally
            {
                moved.Set();
            }
        }

        public void Dispose()
        {
            moved.Close();
        }
    }
}
