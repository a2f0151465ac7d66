/*
 * Keeps a non-blocking lock flag in one integer, 1 when locked and 0 when free, read and cleared
 * through volatile access.
 */
using System;
using System.Threading;

namespace Ellavan.Spa.Common
{
    public class CasLock : ICasLockPolicy
    {
        public CasLock()
        {
            value = Convert.ToInt32(false);
        }


        public bool TryLock()
        {
            // Succeeds only for the caller that swaps 0 to 1; a second caller sees 1 and gets
            // false.
            return Interlocked.CompareExchange(ref value, TrueValue, FalseValue) == FalseValue;
        }


        public bool IsLocked()
        {
            return Thread.VolatileRead(ref value) == TrueValue;
        }


        public void Unlock()
        {
            Thread.VolatileWrite(ref value, FalseValue);
        }


        private static readonly Int32 FalseValue = Convert.ToInt32(false);
        private static readonly Int32 TrueValue = Convert.ToInt32(true);

        private Int32 value;
    }
}
