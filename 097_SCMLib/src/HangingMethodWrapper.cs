using System;
using System.Linq;
using System.Threading;

namespace SCMLib
{
    /// <summary>
    /// This class hundless a wrapping of anohter method when this method should
    /// controled by timeout and hangs. This class can be used only in within single 
    /// thread so Execute method shouldn't be called
    /// concerently from different threads.
    /// </summary>
    internal class HangingMethodWrapper
    {
        private Action m_methodToInvoke;
        private UInt32 m_timeoutInSec;
        private Exception m_innerException;

        public HangingMethodWrapper(Action methodToInvoke, UInt32 timeoutInSec)
        {
            m_methodToInvoke = methodToInvoke;
            m_timeoutInSec = timeoutInSec;
        }

        public void Execute()
        {
            // The work runs on its own background thread so a hung call can be abandoned, and a
            // stray thread never keeps the process alive.
            Thread t = new Thread(new ThreadStart(this.InvokeMethodToInvoke));
            t.IsBackground = true;
            t.Start();
            // The timeout is in seconds; for example 30 becomes a 30000 ms wait. The cast to Int32
            // comes before the multiply, so very large values overflow.
            t.Join((Int32)m_timeoutInSec * 1000);

            if (t.IsAlive)
            {
                try
                {
                    // Thread.Abort is the only way to stop a call that ignores the timeout. Any
                    // exception it raises is traced, and the timeout is still reported.
                    t.Abort();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("CFSACrawler.HangingMethodWrapper.Execute() {0}", ex);
                }

                throw new TimeoutException();
            }
            else
            {
                // An exception caught on the worker thread is rethrown here on the caller's
                // thread. Because the field is never cleared, a later call on the same instance
                // still sees an old failure.
                if (m_innerException != null)
                    throw m_innerException;
            }
        }

        private void InvokeMethodToInvoke()
        {
            try
            {
                m_methodToInvoke();
            }
            catch (Exception ex)
            {
                // It is stored rather than left unhandled, since an unhandled exception on a
                // worker thread would end the process.
                m_innerException = ex;
            }
        }
    }
}
