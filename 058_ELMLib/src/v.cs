/// <summary>
/// The obfuscator's resource accessor, which was not shipped with this part; its member names are
/// hidden too. Each call returns its own member name as text: nothing is decoded.
/// </summary>
internal static class v
{
    internal static string ga() { return "ga"; }
    internal static string gb() { return "gb"; }
    internal static string gc() { return "gc"; }
    internal static string gd() { return "gd"; }
    internal static string ge() { return "ge"; }
    internal static string gf() { return "gf"; }
    internal static string gg() { return "gg"; }
    internal static string gh() { return "gh"; }
    internal static string gi() { return "gi"; }
    internal static string gq() { return "gq"; }
    internal static string gr() { return "gr"; }
    internal static string hb() { return "hb"; }
}
