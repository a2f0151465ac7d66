/*
 * Picks a counter for a limit. A limit above one gives a counting CounterWithLimit, exactly one
 * gives a flag-based counter that is exceeded after any count, and zero or negative gives a
 * counter that is never exceeded.
 */
namespace Ellavan.Spa.Common.Counter
{
    public static class Factory
    {
        public static ICounterWithLimit GetCounterWithLimit(int limit)
        {
            if (limit > 1)
            {
                return new CounterWithLimit(limit);
            }
            
            if (limit == 1)
            {
                return new CounterWithAlwaysExceededLimit();
            }
            
            return new CounterWithNeverExceededLimit();
        }
    }
}
