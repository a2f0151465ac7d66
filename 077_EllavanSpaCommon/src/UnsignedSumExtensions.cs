using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// The sum of unsigned counts, which LINQ's Sum does not take.
    /// </summary>
    public static class UnsignedSumExtensions
    {
        public static uint Sum(this IEnumerable<uint> source)
        {
            uint result = 0;
            foreach (var value in source)
            {
                result += value;
            }
            return result;
        }
    }
}
