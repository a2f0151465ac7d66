/*
 * Locks and unlocks on a caller-supplied context of type T.
 */
namespace SCMLib.StateInTime.Library.Common.ContextLock
{
    public interface IContextLock<T>
    {
        void Lock(T context);
        void Unlock(T context);
    }
}
