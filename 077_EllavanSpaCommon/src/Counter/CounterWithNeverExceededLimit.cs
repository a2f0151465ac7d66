/*
 * A CounterWithLimit built with limit -1 whose IsLimitExceeded always returns false, while
 * counting, HasCount and Reset work as in the base class.
 */
namespace Ellavan.Spa.Common.Counter
{
    internal class CounterWithNeverExceededLimit : CounterWithLimit
    {
        #region Constructors

        public CounterWithNeverExceededLimit()
            : base(-1)
        {
        }

        #endregion

        #region Properties

        #region CounterWithLimit

        /// <summary>
        /// The override is required because the base test count &gt;= -1 would be true for every
        /// count.
        /// </summary>
        public override bool IsLimitExceeded
        {
            get { return false; }
        }

        #endregion

        #endregion
    }
}
