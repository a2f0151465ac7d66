using System;

// The obfuscator's runtime types that StringResolver (furnisher.cs) names, replaced by plain ones so that it
// compiles: they decode nothing (StringResolver's encrypted resource was not shipped, so its first lookup fails
// before any of them is reached).

[Flags]
internal enum ResolutionFlags
{
    Reflected = 1,
    Trusted = 2,
    Untrusted = 4
}

internal static class LicenseCheck
{
    /// <summary>
    /// A number for this build of the program: the hash of its module's version id.
    /// </summary>
    public static long ComputeFingerprint()
    {
        return typeof(LicenseCheck).Module.ModuleVersionId.GetHashCode();
    }
}

internal interface IValueEnumerator<T> : IDisposable
{
    bool MoveNext();

    T GetCurrent();
}

internal interface ValueSequence<T>
{
    IValueEnumerator<T> GetEnumerator();
}

internal static class Iterators
{
    /// <summary>
    /// The four bytes of start, lowest first.
    /// </summary>
    internal sealed class RangeEnumerator : ValueSequence<int>, IValueEnumerator<int>
    {
        public int start;

        private int state;

        private int current;

        public RangeEnumerator(int state)
        {
            this.state = state;
        }

        IValueEnumerator<int> ValueSequence<int>.GetEnumerator()
        {
            return new RangeEnumerator(0) { start = start };
        }

        public bool MoveNext()
        {
            if (state < 0 || state >= 4)
            {
                return false;
            }
            current = (start >> (8 * state)) & 0xFF;
            state++;
            return true;
        }

        public int GetCurrent()
        {
            return current;
        }

        public void Dispose()
        {
            state = 4;
        }
    }
}
