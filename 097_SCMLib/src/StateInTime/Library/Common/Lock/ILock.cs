/*
 * Lock with paired Lock and Unlock calls and no context argument.
 */
namespace SCMLib.StateInTime.Library.Common.Lock
{
    public interface ILock
    {
        void Lock();
        void Unlock();
    }
}
