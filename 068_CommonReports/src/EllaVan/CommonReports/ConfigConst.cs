namespace EllaVan.CommonReports
{
    internal static class ConfigConst
    {
        /// <summary>
        /// The configuration server node where the notification sender stamps its LastKeepAlive.
        /// </summary>
        public const string ConfNotifySenderNode = "/Configuration/NotificationSender";
    }
}
