/*
 * Implements ILock with a reentrant Monitor lock on a private object that no outside code can see.
 */
namespace SCMLib.StateInTime.Library.Common.Lock
{
    public class CriticalSectionLock : ILock
    {
        private readonly object _syncObj;

        public CriticalSectionLock()
        {
            _syncObj = new object();
        }


        public void Lock()
        {
            System.Threading.Monitor.Enter(_syncObj);
        }

        public void Unlock()
        {
            // Exit throws unless this thread holds the lock, so each Lock needs a matching Unlock
            // on the same thread.
            System.Threading.Monitor.Exit(_syncObj);
        }
    }
}
