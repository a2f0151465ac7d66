/*
 * Records only whether anything has been counted, and reports the limit as exceeded as soon as any
 * count exists, which is how a limit of one behaves. Increment and a positive AddCount set the
 * flag, and Reset clears it.
 */
using System;

namespace Ellavan.Spa.Common.Counter
{
    internal class CounterWithAlwaysExceededLimit : ICounterWithLimit
    {
        #region Private Fields

        private bool hasCount;

        #endregion

        #region Constructors

        public CounterWithAlwaysExceededLimit()
        {
        }

        #endregion

        #region Interface Implementations

        #region ICounterWithLimit

        public bool HasCount
        {
            get { return this.hasCount; }
        }

        public bool IsLimitExceeded
        {
            get { return this.hasCount; }
        }

        public void Increment()
        {
            this.hasCount = true;
        }

        public void AddCount(int count)
        {
            if (count < 0)
            {
                throw new ArgumentException("Negative value is invalid", "count");
            }

            // Adding zero leaves the state unchanged, so an empty counter stays under the limit.
            if (count > 0)
            {
                this.hasCount = true;
            }
        }

        public void Reset()
        {
            this.hasCount = false;
        }

        #endregion

        #endregion
    }
}
