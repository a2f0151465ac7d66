/*
 * Maps a statistics settings property name to the matching StatisticsOriginType, and also exposes
 * a fixed seven-day retention period.
 */
using Ellavan.ALE.UsageStatistics;
using Ellavan.ALE.UsageStatistics.Entities;
using System;

internal sealed class OriginTypeParser
{
    /// <summary>
    /// Fixed seven-day span, shared as a static read-only value.
    /// </summary>
    public static readonly TimeSpan RetentionPeriod = TimeSpan.FromDays(7);

    /// <summary>
    /// Get statistics origin type by statistics settings property name.
    /// </summary>
    public static StatisticsOriginType ParseOriginType(string propertyName)
    {
        // Matching is exact and case-sensitive on the whole string, so a name that differs only in
        // case or spacing reaches the default branch.
        switch (propertyName)
        {
            case StatisticsPropertyName.SharePoint:
                return StatisticsOriginType.SharePoint;
            case StatisticsPropertyName.Active_Directory:
                return StatisticsOriginType.ActiveDirectory;
            case StatisticsPropertyName.Exchange:
                return StatisticsOriginType.Exchange;
            case StatisticsPropertyName.Group_Policy:
                return StatisticsOriginType.GroupPolicy;
            case StatisticsPropertyName.AD_Federation_Services:
                return StatisticsOriginType.AdFederationServices;
            // The file servers property maps to WindowsFileServer.
            case StatisticsPropertyName.File_Servers:
                return StatisticsOriginType.WindowsFileServer;
            case StatisticsPropertyName.Microsoft_Entra_ID:
                return StatisticsOriginType.MicrosoftEntraID;
            case StatisticsPropertyName.Microsoft_Teams:
                return StatisticsOriginType.Teams;
            // Any unlisted name throws; a null name also lands here and prints as an empty suffix.
            default:
                throw new ArgumentException("Unknown property name: " + propertyName);
        }
    }
}
