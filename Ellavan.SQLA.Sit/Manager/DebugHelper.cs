using System.Diagnostics;
using System.Threading;

namespace Ellavan.SQLA.Sit.Manager
{
    public static class DebugHelper
    {
        /// <summary>
        /// Waits until a debugger is attached to the process.
        /// </summary>
        public static void WaitDebugger()
        {
            while (!Debugger.IsAttached)
                Thread.Sleep(100);
        }
    }
}
