namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The parts of a plan whose data collection status is kept separately.
    /// </summary>
    public enum StatusComponent
    {
        None,
        Activity,
        Agents,
        AuditArchive,
        AuditAutoConf,
        ItemDiscovery,
        ItemServers,
        MpForced,
        Sit,
        SitManagerAccessAuditDb,
        SitManagerAddServerSession,
        SitManagerCreateSessionForLts,
        SitManagerDeleteContainerSession,
        SitManagerDeleteExpiredSessions,
        SitManagerDeleteInactiveContainers,
        SitManagerDeleteSitSession,
        SitManagerDeleteZeroInstanceSession,
        SitManagerRefreshConfiguration,
        SitManagerRefreshLocalSessionProvider,
        SitManagerRefreshRemoteSessionProvider,
        SitManagerSynchronizeActiveMps,
        SitManagerSynchronizeZeroSession,
        SitManagerUploadSessionsToLts,
        SitManagerUploadSitSessionToLts,
        SitManagerUploadZeroSessionToDb
    }
}
