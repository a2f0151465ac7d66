/*
 * Lock policy that never locks: TryLock always succeeds, IsLocked is always false, Unlock does
 * nothing.
 */
namespace Ellavan.Spa.Common
{
    public class NoCasLockPolicy: ICasLockPolicy
    {
        public bool TryLock()
        {
            return true;
        }


        public bool IsLocked()
        {
            return false;
        }


        public void Unlock()
        {
        }
    }
}
