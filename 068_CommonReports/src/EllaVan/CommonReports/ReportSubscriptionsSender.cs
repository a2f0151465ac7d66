/*
 * Turns subscription models into mail deliveries using one loaded configurator. Both mailing
 * methods follow the same steps. They check that the configuration holds subscriptions, load
 * rendering settings and fill in report names and folder paths. They compute a licence-exceeded
 * flag and build a file-server uploader, then pass a SubscriptionsRoot to
 * SubscriptionsConfigurator.MailSubscriptions. The list method splits its input into a regular and
 * an urgent batch and delivers them in that order. The SendDeliveryReportErrors methods wrap
 * subscriptions the same way and only pass on the error mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using System.Threading;
using System.Diagnostics;
using EllaVan.SQLReportViewer;

namespace EllaVan.CommonReports
{
    /// <summary>
    /// отправка
    /// </summary>
    public class ReportSubscriptionsSender
    {
        private ChangeReporterConfigurator.ChangeReporterConfigurator Configurator { get; set; }
        private ChangeReporterConfigurator.ChangeReporterConfiguration Configuration { get; set; }
        private SubscriptionsConfigurator SubscriptionsConfigurator { get; set; }
        private ISubscriptionDataReader ReportDataDateTimeInterval { get; set; }
        private IAuditedSystemMetaDataReader AuditedSystemDataReader { get; set; }

        /// <summary>
        /// Инициализирует экземпляр класса ReportSubscriptionsSender.
        /// </summary>
        /// <param name="configurator">конфигуратор.</param>
        /// <param name="reportDataDateTimeInterval">Отчёты по значению элемента в таблице SubscriptionReportDataTime в БД.</param>
        /// <param name="logger">логгер.</param>
        public ReportSubscriptionsSender(ChangeReporterConfigurator.ChangeReporterConfigurator configurator, ISubscriptionDataReader reportDataDateTimeInterval, IEventLogger logger)
        {
            this.Configurator = configurator;
            this.ReportDataDateTimeInterval = reportDataDateTimeInterval;
            this.SubscriptionsConfigurator = new SubscriptionsConfigurator(logger);
            this.Configuration = configurator.Configuration;
            // The configurator itself serves as the audited system metadata reader that is later
            // given to the item validator factory.
            AuditedSystemDataReader = configurator;
        }

        /// <summary>
        /// рассылка по подпискам
        /// </summary>
        /// <param name="subscriptions">Список подписок, которым необходимо разослать отчеты.</param>
        /// <param name="cancellationToken"></param>
        public void MailSubscriptions(IEnumerable<SubscriptionModel> subscriptions, CancellationToken cancellationToken)
        {
            // Both guards test the subscriptions stored in the loaded configuration, not the
            // argument. If the configuration has none, nothing is sent even when the argument has
            // items. An empty argument with configured subscriptions passes through and sends
            // nothing.
            if (this.Configuration.Subscriptions == null)
            {
                Trace.TraceWarning("No subscriptions have been created to send reports by email.");
                return;
            }

            if (this.Configuration.Subscriptions.Subscriptions == null || !this.Configuration.Subscriptions.Subscriptions.Any())
            {
                Trace.TraceInformation("There are no subscriptions to send reports.");
                return;
            }

            //read and load notification and rendering settings
            RenderingSettings render = new RenderingSettingsManager().Load();

            // Sets ReportName and ReportsFolderPath on the given models in place, and throws if
            // the reports folder path cannot be read from the registry. The argument is enumerated
            // here and again below, so it should be a collection whose items stay the same across
            // passes.
            this.SubscriptionsConfigurator.InitializeReportsNames(subscriptions);

            // The flag is computed once per call and shared by both batches, so the licence reads
            // are not repeated per batch.
            bool hasExceededLicense = HasExceededLicense();

            var reportUploader = new ReportToFileServerUploader(this.Configurator.GetAuditArchiveAccountService().Read());

            List<SubscriptionModel> regularSubs = new List<SubscriptionModel>();
            List<SubscriptionModel> urgentSubs = new List<SubscriptionModel>();

            // Any Delivery.Option other than Urgent counts as regular. For example, five
            // subscriptions with two urgent give a regular batch of three, sent first, and an
            // urgent batch of two, sent in a second call.
            foreach (var sub in subscriptions)
            {
                if (sub.Delivery.Option == DeliveryOption.Urgent)
                    urgentSubs.Add(sub);
                else
                    regularSubs.Add(sub);
            }

            // The logged count is the size of the regular batch only.
            Trace.TraceInformation("All subscriptions to be sent: " + regularSubs.Count);
            if (regularSubs.Count > 0)
            {
                Trace.TraceInformation("Sending only regular subscriptions.");
                // Each batch gets its own SubscriptionsRoot over the same store service. Rendering
                // settings, licence flag, uploader and cancellation token are shared between the
                // two batches.
                SubscriptionsRoot subRoot = new SubscriptionsRoot(this.Configuration.Subscriptions.SubscriptionsCsStoreService, regularSubs);
                this.SubscriptionsConfigurator.MailSubscriptions(this.Configuration.Settings.SMTPSettings,
                    subRoot, this.Configuration.Settings.SQLReportingSettings,
                    render, hasExceededLicense, reportUploader, this.ReportDataDateTimeInterval, this.AuditedSystemDataReader, cancellationToken);
                Trace.TraceInformation("Completed processing regular subscriptions!");
            }
            else
            {
                Trace.TraceInformation("No subscriptions have been created to send reports by email.");
            }

            Trace.TraceInformation("All urgent subscriptions to be sent: " + urgentSubs.Count);
            if (urgentSubs.Count > 0)
            {
                Trace.TraceInformation("Sending only urgent subscriptions.");
                SubscriptionsRoot subRoot = new SubscriptionsRoot(this.Configuration.Subscriptions.SubscriptionsCsStoreService, urgentSubs);
                this.SubscriptionsConfigurator.MailSubscriptions(this.Configuration.Settings.SMTPSettings,
                    subRoot, this.Configuration.Settings.SQLReportingSettings,
                    render, hasExceededLicense,  reportUploader, this.ReportDataDateTimeInterval, this.AuditedSystemDataReader, cancellationToken);
                Trace.TraceInformation("Completed processing urgent subscriptions!");
                // Returning here only skips the trace below about having no urgent subscriptions.
                return;
            }

            Trace.TraceInformation("No urgent subscriptions have been created to send reports by email.");
        }

        /// <summary>
        /// отправка одной подписки
        /// </summary>
        /// <param name="subscription"></param>
        /// <param name="cancellationToken"></param>
        public void MailSubscription(SubscriptionModel subscription, CancellationToken cancellationToken)
        {
            // Same guards and preparation as MailSubscriptions, but without a split: the single
            // subscription is delivered in one call whatever its delivery option.
            if (this.Configuration.Subscriptions == null)
            {
                Trace.TraceWarning("No subscriptions have been created to send reports by email.");
                return;
            }

            if (this.Configuration.Subscriptions.Subscriptions == null || !this.Configuration.Subscriptions.Subscriptions.Any())
            {
                Trace.TraceInformation("There are no subscriptions to send reports.");
                return;
            }

            //read and load notification and rendering settings
            RenderingSettings render = new RenderingSettingsManager().Load();

            this.SubscriptionsConfigurator.InitializeReportName(subscription);

            bool hasExceededLicense = HasExceededLicense();

            var reportUploader = new ReportToFileServerUploader(this.Configurator.GetAuditArchiveAccountService().Read());

            SubscriptionsRoot subRoot = new SubscriptionsRoot(this.Configuration.Subscriptions.SubscriptionsCsStoreService, subscription);
            this.SubscriptionsConfigurator.MailSubscriptions(this.Configuration.Settings.SMTPSettings,
                subRoot, this.Configuration.Settings.SQLReportingSettings,
                render, hasExceededLicense,  reportUploader, this.ReportDataDateTimeInterval, this.AuditedSystemDataReader, cancellationToken);
        }

        /// <summary>
        /// Returns true if any audited system with an MNCAs licence has a usage value above its
        /// LicenseCount. Systems with no licence read or another licence type are skipped. Example:
        /// LicenseCount 100 against a value of 120 gives true, while 100 against 100 gives false.
        /// The OR keeps the result true once any system exceeds its licence.
        /// </summary>
        private bool HasExceededLicense()
        {
            var ls = Configurator.GetLicensesService();
            var listms = Configurator.ReadAuditedSystemsMetaStore();
            LicenseInfo li;
            Boolean flag = false;

            foreach (var item in listms)
            {
                li = null;
                ls.TryRead(item.Id, out li);
                if (li != null && li.Type == LicenseInfo.LicenseType.MNCAs)
                {
                    int val;
                    // The usage value is looked up per system for the scope that
                    // ScopeItemConvertor builds from the configurator.
                    Configurator.GetLicensesService().TryRead(item.Id, ScopeItemConvertor.ConvertTo(Configurator), out val);
                    flag |= li.LicenseCount < val;
                }
            }
            return flag;
        }

        /// <summary>
        /// отправка уведомлений об ошибках рассылки подписок
        /// </summary>
        /// <param name="subscriptions"></param>
        /// <param name="errorText"></param>
        public void SendDeliveryReportErrors(IEnumerable<SubscriptionModel> subscriptions, string errorText)
        {
            // The root covers exactly the given subscriptions, so only they receive the error
            // text.
            var subRoot = new SubscriptionsRoot(this.Configuration.Subscriptions.SubscriptionsCsStoreService,
                subscriptions);
            this.SubscriptionsConfigurator.SendDeliveryReportErrors(subRoot, this.Configuration.Settings.SMTPSettings,
                errorText);
        }

        /// <summary>
        /// отправка уведомления об ошибке рассылки одной подписки
        /// </summary>
        /// <param name="subscription"></param>
        /// <param name="errorText"></param>
        public void SendDeliveryReportErrors(SubscriptionModel subscription, string errorText)
        {
            var subRoot = new SubscriptionsRoot(this.Configuration.Subscriptions.SubscriptionsCsStoreService,
                subscription);
            this.SubscriptionsConfigurator.SendDeliveryReportErrors(subRoot, this.Configuration.Settings.SMTPSettings,
                errorText);
        }
    }
}
