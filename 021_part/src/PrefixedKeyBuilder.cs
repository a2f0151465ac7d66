/// <summary>
/// Builds a key by prepending a fixed stored prefix to the subfolder.
/// </summary>
public sealed class PrefixedKeyBuilder
{
    private static string adcrUseConfigServerSubfolder = StringLookup.fi(2068680774);

    public static string BuildKey(string subfolder)
    {
        return adcrUseConfigServerSubfolder + subfolder;
    }
}
