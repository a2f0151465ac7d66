namespace Ellavan.ALE.UsageStatistics
{
    /// <summary>
    /// The reason titles OriginTypeParser knows.
    /// </summary>
    internal static class StatisticsPropertyName
    {
        public const string SharePoint = "SharePoint";
        public const string Active_Directory = "Active Directory";
        public const string Exchange = "Exchange";
        public const string Group_Policy = "Group Policy";
        public const string AD_Federation_Services = "AD Federation Services";
        public const string File_Servers = "File Servers";
        public const string Microsoft_Entra_ID = "Microsoft Entra ID";
        public const string Microsoft_Teams = "Microsoft Teams";
    }
}
