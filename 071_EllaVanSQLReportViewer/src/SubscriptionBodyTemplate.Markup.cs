namespace EllaVan.SQLReportViewer
{
    public static partial class SubscriptionBodyTemplate
    {
        public const string BR = "<br/>";
        public const string TABLE = "<table class=\"table-row\">";
        public const string TABLE_END = "</table>";
        public const string HR = "<tr><td><hr/></td></tr>";
        public const string TD_NEW_LINE = "<tr><td>&nbsp;</td></tr>";
        public const string SPACER = "<tr><td class=\"tBorder\">&nbsp;</td></tr>";
    }
}
