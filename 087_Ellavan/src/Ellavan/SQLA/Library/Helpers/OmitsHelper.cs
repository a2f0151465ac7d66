/*
 * Decides whether an event value survives one omit value: every method returns false for a match
 * and true otherwise. The public methods differ only in how a null or empty event value is
 * treated. Other values go to FilterOmitValue, where an omit value equal to the marker matches
 * anything, and one containing it is a wildcard pattern tested by AD_Utils.IsInWildcards.
 */
using Ellavan.SQLA.Common.Utils;
using System;
using System.Linq;
using AD_Utils = PrivaLio.AD_Utils;

namespace Ellavan.SQLA.Library.Helpers
{
    public static class OmitsHelper
    {
        public static bool FilterNotNullOmitValue(string eventValue, string omitValue)
        {
            // Null and empty event values are never kept here, whatever the omit value.
            if (string.IsNullOrEmpty(eventValue))
            {
                return false;
            }
            return FilterOmitValue(eventValue, omitValue);
        }

        public static bool FilterNullOmitValue(string eventValue, string omitValue)
        {
            // A null event is kept only when an omit value is set and is not the bare marker.
            if (eventValue == null)
            {
                //is null
                if (!string.IsNullOrEmpty(omitValue))
                {
                    return !omitValue.Equals("\uFF5F\u8413".DS());
                }
                return false;
            }
            //is not null
            return FilterOmitValue(eventValue, omitValue);
        }

        public static bool FilterWhoValue(string eventValue, string omitValue)
        {
            return FilterWhoValue(eventValue, omitValue, new string[] { ResourceStrings2.GetString(-49787772) });
        }

        private static bool FilterWhoValue(string eventValue, string omitValue, string[] excludedValues)
        {
            if (eventValue == null)
            {
                // Same as the null rule in FilterNullOmitValue, but a null event is also dropped
                // when the omit value equals one of excludedValues, ignoring case.
                return (string.IsNullOrEmpty(omitValue) || omitValue.Equals("\uFF5F\u8413".DS()) || Enumerable.Any(excludedValues, (string value) => omitValue.Equals(value, StringComparison.InvariantCultureIgnoreCase))) ? false : true;
            }
            return FilterOmitValue(eventValue, omitValue);
        }

        private static bool FilterOmitValue(string eventValue, string omitValue)
        {
            if (omitValue.Equals("\uFF5F\u8413".DS()))
            {
                return false;
            }
            if (eventValue.Equals(omitValue, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (omitValue.Contains("\uFF5F\u8413".DS()))
            {
                return !AD_Utils.IsInWildcards(eventValue, omitValue);
            }
            return true;
        }

    }
}
