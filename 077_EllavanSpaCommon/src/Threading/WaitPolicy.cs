/*
 * Implements IWaitPolicy by blocking on a given WaitHandle for up to the requested milliseconds
 * and returning whether it was signalled.
 */
using System.Threading;

namespace Ellavan.Spa.Common.Threading
{
    public class WaitPolicy : IWaitPolicy
    {
        private readonly WaitHandle handle;

        public WaitPolicy(WaitHandle handle)
        {
            this.handle = handle;
        }

        public bool Wait(int millisecondsTimeout)
        {
            return handle.WaitOne(millisecondsTimeout);
        }
    }
}
