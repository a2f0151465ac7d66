namespace Ellavan.ALE.DomainModel.Network
{
    /// <summary>
    /// Operating system of a computer or device; Unknown is the default.
    /// </summary>
    public enum PlatformName
    {
        Unknown = 0,

        Windows,

        Android,

        iPhone,

        MacOS,

        Linux,

        Native,

        NativeLegacy
    }
}
