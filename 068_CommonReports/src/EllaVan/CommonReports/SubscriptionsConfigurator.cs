/*
 * Prepares subscription models and drives their delivery and error mails. The reports folder path
 * is read from the registry and expanded. It is set on each subscription and also used to create
 * the report reader on first use, which then resolves report names. MailSubscriptions runs a
 * delivery service over a SubscriptionsRoot and mails an error report when SendErrorsByEmail is
 * set and delivery collected errors. SendDeliveryReportErrors mails a given error text instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using EllaVan.SQLReportViewer;

namespace EllaVan.CommonReports
{
    /// <summary>
    /// конфигурации подписок и уведомлений
    /// </summary>
    public class SubscriptionsConfigurator
    {
        private readonly IEventLogger logger;
        private IReportReader reporter;
        private IEventLogger Logger { get { return this.logger; } }

        private IReportReader Reporter
        {
            // Created on first access and cached on the instance, so the registry lookup for its
            // folder runs once per instance. If the lookup throws, nothing is cached and the next
            // access tries again.
            get { return this.reporter ?? (this.reporter = new ReportReader(this.GetReportsFolderPath())); }
        }

        /// <summary>
        /// Получить имя системы
        /// </summary>
        public string SystemName { get { return ProductInfo.GetProductName(); } }

        /// <summary>
        /// Инициализирует экземпляр класса SubscriptionsConfigurator.
        /// </summary>
        /// <param name="logger">логгер.</param>
        public SubscriptionsConfigurator(IEventLogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Отправить по почте уведомления об ошибках рассылки
        /// </summary>
        /// <param name="subscriptionsRoot"></param>
        /// <param name="smtpSettings">SMTP сервер.</param>
        public void SendDeliveryReportErrors(SubscriptionsRoot subscriptionsRoot, SMTPSettings smtpSettings, string errorText)
        {
            SubscriptionMailer mailSender = new SubscriptionMailer(this.Logger);
            mailSender.SendSubscriptionEmails(subscriptionsRoot, smtpSettings, this.SystemName, errorText);
        }

        /// <summary>
        /// Отправить по почте отчеты подписок.
        /// </summary>
        /// <param name="smtpSettings">SMTP сервер.</param>
        /// <param name="subscriptionsRoot">Список подписок, которым необходимо разослать отчеты.</param>
        /// <param name="sqlReportingSettings">sqlReportingSettings.</param>
        /// <param name="hasExceededLicense"></param>
        /// <param name="reportToFileServerUploader"></param>
        /// <param name="reportDataDateTimeInterval"></param>
        /// <param name="auditedSystemDataReader"></param>
        /// <param name="renderingSettings">renderingSettings.</param>
        /// <param name="cancellationToken"></param>
        public void MailSubscriptions(SMTPSettings smtpSettings, SubscriptionsRoot subscriptionsRoot,
            SQLReportingSettings sqlReportingSettings, RenderingSettings renderingSettings, bool hasExceededLicense,
            IReportToFileServerUploader reportToFileServerUploader, ISubscriptionDataReader reportDataDateTimeInterval,
            IAuditedSystemMetaDataReader auditedSystemDataReader, CancellationToken cancellationToken)
        {
            Trace.TraceInformation("Creating report items validation to email subscriptions {0}:{1}, From:{2}, SSRS:{3}",
                                   smtpSettings.ServerName, smtpSettings.Port, smtpSettings.FromAddress, sqlReportingSettings.SRSReportServer);

            // The delivery parameters take the product name and use the SMTP from-address as
            // sender. Each call makes a new delivery service, and its DeliveryReportErrors are
            // read after delivery.
            var deliveryParameters = new SubscriptionDeliveryParameters();
            deliveryParameters.ProductDisplayName = this.SystemName;
            deliveryParameters.Sender = smtpSettings.FromAddress;

            var s = new SubscriptionDeliveryService(this.Logger);
            var validatorFactory = new ItemsValidatorFactory(sqlReportingSettings, auditedSystemDataReader);
            s.DeliverySubscriptions(deliveryParameters, sqlReportingSettings, smtpSettings, renderingSettings, subscriptionsRoot, hasExceededLicense,
                 reportToFileServerUploader, this.Reporter, reportDataDateTimeInterval, validatorFactory, cancellationToken);

            // An error report is sent only when the flag is set and delivery left at least one
            // error. A null error collection counts as no errors.
            if (reportDataDateTimeInterval.SendErrorsByEmail)
            {
                if (s.DeliveryReportErrors != null && s.DeliveryReportErrors.Count() > 0)
                {
                    SubscriptionMailer mailSender = new SubscriptionMailer(this.Logger);
                    mailSender.SendErrorReports(subscriptionsRoot, smtpSettings, this.SystemName,
                        s.DeliveryReportErrors, hasExceededLicense);
                }
            }
        }

        /// <summary>
        /// Инициализировать имя отчета по id,
        /// подставить имя папки с отчетами
        /// </summary>
        /// <param name="subscriptions">Подписка</param>
        public void InitializeReportsNames(IEnumerable<SubscriptionModel> subscriptions)
        {
            // The first pass resolves names, falling back to the report id as text when the reader
            // finds no report. Example: a subscription whose report is not found gets ReportName
            // equal to ReportId.ToString(). Using Reporter here creates it on the first iteration.
            foreach (var subscription in subscriptions)
            {
                Report report = this.Reporter.TryRead(subscription);
                subscription.ReportName = report != null ? report.Name : subscription.ReportId.ToString();
            }

            // The folder path is read after the name loop, so even an empty sequence reads the
            // registry and throws when the value is missing.
            string reportsFolderPath = this.GetReportsFolderPath();
            foreach (var subscription in subscriptions)
            {
                subscription.ReportsFolderPath = reportsFolderPath;
            }
        }

        /// <summary>
        /// Инициализировать имя отчета по id,
        /// подставить имя папки с отчетами
        /// </summary>
        /// <param name="subscription">Подписка</param>
        public void InitializeReportName(SubscriptionModel subscription)
        {
            Report report = this.Reporter.TryRead(subscription);
            subscription.ReportName = report != null ? report.Name : subscription.ReportId.ToString();

            string reportsFolderPath = this.GetReportsFolderPath();
            subscription.ReportsFolderPath = reportsFolderPath;
        }

        private string GetReportsFolderPath()
        {
            Trace.TraceInformation("GetReportsFolderPath");
            string reportsFolderPath = null;
            // A missing registry value leaves reportsFolderPath null, which becomes an exception
            // carrying the product's registry-corrupted message.
            Wow64RegistryAccessor.TryGetValue<string>(String.Empty, Common.ProductPathRegKeyName, out reportsFolderPath);
            if (reportsFolderPath == null)
                throw new Exception(ProductInfo.GetRegistryCorruptedMessage());

            Trace.TraceInformation($"GetReportsFolderPath восстановленный из реестра {reportsFolderPath}");

            // Any %VAR% references in the stored value are expanded before the path is returned.
            string res = System.Environment.ExpandEnvironmentVariables(reportsFolderPath);
            Trace.TraceInformation($"GetReportsFolderPath {res}");
            return res;
        }
    }
}
