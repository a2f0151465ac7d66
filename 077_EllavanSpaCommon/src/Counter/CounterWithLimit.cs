/*
 * Keeps an integer count against a fixed limit and reports the limit as exceeded once the count
 * reaches it, so with limit 3 the third Increment makes IsLimitExceeded true. Increment and
 * AddCount stop at Int32.MaxValue instead of wrapping, and Reset returns the count to zero.
 */
using System;

namespace Ellavan.Spa.Common.Counter
{
    internal class CounterWithLimit : ICounterWithLimit
    {
        #region Private Fields

        private readonly int limit;

        private int count;

        #endregion

        #region Constructors

        public CounterWithLimit(int limit)
        {
            this.limit = limit;
            this.count = 0;
        }

        #endregion

        #region Interface Implementations

        #region ICounterWithLimit

        public virtual bool HasCount
        {
            get { return this.count > 0; }
        }

        public virtual bool IsLimitExceeded
        {
            get { return this.count >= this.limit; }
        }

        public virtual void Increment()
        {
            // Stops at Int32.MaxValue so the count never wraps to a negative number.
            if (this.count < int.MaxValue)
            {
                this.count++;
            }
        }

        public virtual void AddCount(int count)
        {
            if (count < 0)
            {
                throw new ArgumentException("Negative value is invalid", "count");
            }

            // Compares the addend with the remaining headroom instead of computing the sum, so
            // nothing can wrap. With count 10 and an addend that leaves a headroom of exactly 10,
            // the else branch sets Int32.MaxValue, which equals the exact sum.
            if (Int32.MaxValue - count > this.count) // There is no overflow
            {
                this.count += count;
            }
            else
            {
                this.count = Int32.MaxValue;
            }
        }

        public virtual void Reset()
        {
            this.count = 0;
        }

        #endregion

        #endregion
    }
}
