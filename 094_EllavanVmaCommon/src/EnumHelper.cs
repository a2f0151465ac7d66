/*
 * Extension helpers that test CollectResult flag values and render the set flags as a
 * comma-separated list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Vma.Common
{
    public static class EnumHelper
    {
        public static bool HasFlag(this CollectResult current, CollectResult value)
        {
            return HasFlag(current & value);
        }

        public static bool HasFlag(this CollectResult current)
        {
            // True when any bit that also belongs to All is set.
            return (current & CollectResult.All) != CollectResult.None;
        }

        public static bool HasMask(this CollectResult current)
        {
            // True when none of the DataProviderMask bits are set.
            return (current & CollectResult.DataProviderMask) == 0;
        }

        public static string DetailedInfo(this CollectResult result)
        {
            // Walks every declared CollectResult value except None and keeps each one whose bits
            // are all set in result, so a combined value such as All is listed too when all of its
            // bits are present.
            IEnumerable<CollectResult> values = (from System.Enum i in Enum.GetValues(typeof(CollectResult))
                where !i.Equals(CollectResult.None) && ((Enum)result).HasFlag(i)
                select (CollectResult)i);

            var resultString = values.Aggregate(string.Empty, (i, j) =>
                                                                  {
                                                           var returnValue = (i + string.Format("{0},", j));
                                                           return returnValue;
                                                       });

            // Each name was appended with a trailing comma, as in "A,B,", and trimming gives
            // "A,B"; with no flags set the result is an empty string.
            return resultString.TrimEnd(',');
        }
    }
}
