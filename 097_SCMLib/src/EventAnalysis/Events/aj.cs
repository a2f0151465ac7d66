namespace SCMLib
{
    /// <summary>
    /// The compiler's string-switch hash the obfuscated parser calls (32-bit FNV-1a, as the C#
    /// compiler emits for a switch on strings); the cases then compare the strings themselves.
    /// </summary>
    internal static class aj
    {
        internal static uint ComputeStringHash(string s)
        {
            uint hash = 2166136261u;
            if (s != null)
            {
                foreach (char c in s)
                    hash = (c ^ hash) * 16777619u;
            }
            return hash;
        }
    }
}
