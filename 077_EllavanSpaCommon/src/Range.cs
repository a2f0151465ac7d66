using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// A closed range of values, Min to Max.
    /// </summary>
    [Serializable]
    public class Range<T> where T : IComparable<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }

        public bool Contains(T value)
        {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }
    }
}
