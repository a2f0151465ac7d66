/*
 * Pairs a target name with platform info and tests whether another name and platform match it.
 */
using Ellavan.Registry;

internal sealed class PlatformTarget
{
    private string targetName;
    private PlatformInfo platform;

    public PlatformTarget(string targetName, PlatformInfo platform)
    {
        SetTargetName(targetName);
        this.platform = platform;
    }

    public string GetTargetName()
    {
        return targetName;
    }

    private void SetTargetName(string value)
    {
        targetName = value;
    }

    /// <summary>
    /// Version and AddressWidth must both be equal. Then the name matches if it contains the target
    /// name, ignoring case, so "WinServer2019" matches the target "server".
    /// </summary>
    public bool Matches(string name, PlatformInfo other)
    {
        if (platform.Version != other.Version)
        {
            return false;
        }
        if (platform.AddressWidth != other.AddressWidth)
        {
            return false;
        }
        return name.ToUpperInvariant().Contains(GetTargetName().ToUpperInvariant());
    }
}
