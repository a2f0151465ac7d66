/// <summary>
/// Value sequences for StringTable's key derivation.
/// </summary>
internal static class SequenceGenerators
{
    /// <summary>
    /// The four bytes of StartValue, low byte first, leaving out those equal to the filter value.
    /// </summary>
    internal sealed class FilteredIntEnumerator : IValueEnumerable<int>, IValueEnumerator<int>
    {
        private readonly int _filter;
        private int _index = -1;

        public FilteredIntEnumerator(int filter)
        {
            _filter = filter;
        }

        public int StartValue { get; set; }

        IValueEnumerator<int> IValueEnumerable<int>.GetEnumerator()
        {
            _index = -1;
            return this;
        }

        public bool MoveNext()
        {
            while (++_index < 4)
            {
                if (Current() != _filter)
                {
                    return true;
                }
            }

            return false;
        }

        public int Current()
        {
            return (StartValue >> (_index << 3)) & 0xFF;
        }

        public void Dispose()
        {
        }
    }
}
