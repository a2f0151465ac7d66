/*
 * Disposable facade over a configuration server. It reads the settings sections and subscriptions
 * and hands out narrower services for licenses, the archive account and containers.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IConfigStoreService : IDisposable
    {
        IConfigServer ConfigServer { get; }

        SMTPSettings ReadSmtpSettings();

        RepositorySettings ReadAuditArchiveSettings();
        
        SQLReportingSettings ReadSQLReportingSettings();

        RetentionSettings ReadDatabaseRetentionSettings();

        /// <summary>
        /// The caller passes a list that collects non-critical errors found while reading, so that
        /// list must accept additions.
        /// </summary>
        SubscriptionsRoot ReadSubscriptions(IList<NoCriticalError> noCriticalErrors);

        SubscriptionsRoot ReadSubscription(Guid subscriptionId, IList<NoCriticalError> noCriticalError);

        IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore();

        ILicensesService GetLicensesService();

        IAuditArchiveAccountService GetAuditArchiveAccountService();


        IContainerService GetContainerService();
    }
}
