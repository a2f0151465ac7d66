namespace Ellavan.AuditCore.ComponentsLib
{
    /// <summary>
    /// Hands a statistics request to the AuditCore service's UsageStatistics handler, which sends
    /// it on; a failure comes back as the service client's exception.
    /// </summary>
    public static class UsageStatisticsClient
    {
        public const string HandlerName = "UsageStatistics";

        public static void Send(IACNode request)
        {
            using (var processor = CServiceClient.OpenACService(HandlerName))
            using (processor.ProcessRequest(request))
            {
            }
        }
    }
}
