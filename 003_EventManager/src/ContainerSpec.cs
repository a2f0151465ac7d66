/*
 * Parses a '#'-separated list of key~value entries into a ContainerSpec holding a target, numeric
 * flags, an optional title and the caller's order. The constructor is private, so Parse is the
 * only way to build one.
 */
using System;

internal sealed class ContainerSpec
{
    public int Order;
    public uint Flags;
    public string Title = string.Empty;
    public string Target = string.Empty;

    private ContainerSpec()
    {
    }

    /// <summary>
    /// Empty entries are dropped, each value is unescaped, unknown keys are ignored, and a repeated
    /// key overwrites the earlier value. "a~x#b~y" yields the entries "a~x" and "b~y". An entry
    /// with no '~' throws IndexOutOfRangeException at pair[1].
    /// </summary>
    public static ContainerSpec Parse(string text, int order, bool includeTitle)
    {
        ContainerSpec spec = new ContainerSpec();
        string[] entries = text.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string entry in entries)
        {
            string[] pair = entry.Split(new char[] { '~' });
            pair[1] = PrivaLio.AD_Utils.UnescapeString(pair[1]);
            string key = pair[0];
            if (key == EncodedStringTable.GetString(-1020377755))
            {
                spec.Target = pair[1];
            }
            else if (key == EncodedStringTable.GetString(-1020377748))
            {
                // A value that cannot be parsed sets Flags to 0.
                uint.TryParse(pair[1], out spec.Flags);
            }
            else if (key == EncodedStringTable.GetString(-1020377769))
            {
                if (includeTitle)
                    spec.Title = pair[1];
            }
        }
        spec.Order = order;
        return spec;
    }
}
