namespace SCMLib.StateInTime.SessionProvider
{
    using SCMLib.StateInTime.Library.Common.ContextLock;
    using SCMLib.StateInTime.Library.Common.Storage;
    using SCMLib.StateInTime.Library.Common.Configuration;
    using SCMLib.Impersonation;
    /// <summary>Фабрика провайдеров сессий аудитируемой системы</summary>
    public static class SessionProviderFactory
    {
        /*
         * Синглтоны, которые необходимо создавать для локального и удаленного провайдеров
         * Так как Контроллер может одновременно создавать как несколько удаленных провайдеров для разных удаленных узлов, так и несколько локальных для разных мониторингов
         * А так как операции одновременного чтения/записи бесполезны и опасны, то блокировки локальных и удаленных провайдеров должны быть синглтонами 
         */
        private static IContextLock<string> localSystemSitLock = new CriticalSectionContextLock<string>();
        /// <summary>
        /// This lock is separate from the local one, so local and remote providers never wait on
        /// each other.
        /// </summary>
        private static IContextLock<string> remoteSystemSitLock = new CriticalSectionContextLock<string>();

        /// <summary>
        /// Создать локальный провайдер контекстов сессий аудитируемой системы
        /// </summary>
        public static IAuditedSystemSitSessionsProvider GetLocalAuditedSystemSitSessionsProvider(string shortTermPath)
        {
            // Every local provider shares one lock, even for different shortTermPath values.
            return GetAuditedSystemSitSessionsProvider(StorageFactory.GetLocalSitStorage(shortTermPath), localSystemSitLock);
        }

        /// <summary>
        /// Создать удаленный провайдер контекстов сессий аудитируемой системы
        /// </summary>
        public static IAuditedSystemSitSessionsProvider GetRemoteAuditedSystemSitSessionsProvider(IAuditArchiveSettings auditArchiveSettings)
        {
            var auditedSystemSitSessionsProvider = GetAuditedSystemSitSessionsProvider(StorageFactory.GetRemoteSitStorage(auditArchiveSettings), remoteSystemSitLock);

            // Account and Password are read only when this flag is set; otherwise the plain
            // provider is returned.
            if (auditArchiveSettings.UseCustomAccount)
            {
                // The wrapper goes around the provider that already holds the shared remote lock,
                // so wrapped and unwrapped remote providers still serialize on the same lock.
                auditedSystemSitSessionsProvider = GetAuditedSystemSitSessionsProviderImpersonatingWrapper(auditedSystemSitSessionsProvider, StorageFactory.GetImpersonatingContextProviderFromCache(auditArchiveSettings.Account, auditArchiveSettings.Password));
            }
            return auditedSystemSitSessionsProvider;
        }

        /// <summary>
        /// Each call builds a new provider; only the lock instance is shared.
        /// </summary>
        private static IAuditedSystemSitSessionsProvider GetAuditedSystemSitSessionsProvider(IStorage storage, IContextLock<string> contextLock)
        {
            return new AuditedSystemSitSessionsProvider(storage, contextLock);
        }

        private static IAuditedSystemSitSessionsProvider GetAuditedSystemSitSessionsProviderImpersonatingWrapper(IAuditedSystemSitSessionsProvider provider, IImpersonationContextProvider impersonationContextProvider)
        {
            return new AuditedSystemSitSessionsProviderImpersonatingWrapper(provider, impersonationContextProvider);
        }
    }
}
