namespace Ellavan.ALE.UsageStatistics.Entities
{
    /// <summary>
    /// Where an origin of a lockout was found; NoEvents marks an examined computer without one,
    /// System the origins left out of the severity counts.
    /// </summary>
    internal enum StatisticsOriginType
    {
        NoEvents = 0,
        System = 1,
        SharePoint = 2,
        ActiveDirectory = 3,
        Exchange = 4,
        GroupPolicy = 5,
        AdFederationServices = 6,
        WindowsFileServer = 7,
        MicrosoftEntraID = 8,
        Teams = 9,
    }
}
