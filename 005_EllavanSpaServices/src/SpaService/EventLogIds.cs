namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// The agent-side events the host's health counts never report. Their message table was not
    /// shipped; they take ids after the host's own (NativeConstants ends at 1295).
    /// </summary>
    internal enum EventLogIds
    {
        AgentNotInstalled = 1296,
        RetentionAgentRuleChanged = 1297,
        SiteCollectionAccessAgentRuleChanged = 1298
    }
}
