using System;

namespace Ellavan.ADA.Common
{
    public static class StringExtensions
    {
        public static bool EqualsCaseInsensitive(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
