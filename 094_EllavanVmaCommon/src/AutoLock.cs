using System;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common
{
    // This class wraps an ILockPolicy object in a "using" block

    public sealed class AutoLock : IDisposable
    {
        private ILockPolicy lockPolicy;

        public AutoLock(ILockPolicy source)
        {
            // Throw an exception if the source is null
            if (source == null)
                throw new ArgumentNullException("source");

            // Call the lock method
            source.Lock();

            // Save the locking object
            lockPolicy = source;
        }

        // Place the unlock routine in the Dispose method

        public void Dispose()
        {
            // If the lockPolicy object exists
            if (lockPolicy != null)
            {
                // Call its unlock method
                lockPolicy.Unlock();
                // Clearing the field makes a second Dispose do nothing, so Unlock runs at most
                // once.
                lockPolicy = null;
            }
        }
    }
}
