/*
 * Base class for a report mailing run. A derived service first calls TryLoadConfiguration to build
 * and load a ChangeReporterConfigurator, either for one subscription id or without one. It then
 * passes that configurator to one of the InternalStart overloads, which give the subscriptions to
 * a new ReportSubscriptionsSender. Non-critical configuration errors are traced and cleared.
 * Failures caught while loading or sending are traced, mailed to the subscribers when the data
 * reader asks for it, and passed to the virtual OnThrow hook. The base OnThrow is empty, so unless
 * an override throws, caught failures end as log entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;

namespace EllaVan.CommonReports
{
    /// <summary>
    /// Работает с заданиями рассылки.
    /// </summary>
    public abstract class CommonReportsService
    {
        /// <summary>
        /// Отчеты по значению элемента в таблице SubscriptionReportDataTime в БД.
        /// </summary>
        private ISubscriptionDataReader ReportDataDateTimeInterval { get; set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="reportDataDateTimeInterval">Отчёты по значению элемента в таблице SubscriptionReportDataTime в БД.</param>
        protected CommonReportsService(ISubscriptionDataReader reportDataDateTimeInterval)
        {
            // Each ReportSubscriptionsSender created by InternalStart gets this reader. Its
            // SendErrorsByEmail flag decides whether a failed run mails an error notice to
            // subscribers.
            this.ReportDataDateTimeInterval = reportDataDateTimeInterval;
        }

        /// <summary>
        /// Вызывается при возникновении исключения.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Источник ошибки.</param>
        protected virtual void OnThrow(string message, Exception innerException)
        {
        }

        /// <summary>
        /// Обработка ошибок при чтении основных настроек и настроек рассылок.
        /// </summary>
        /// <param name="noCriticalErrors">Список некритических ошибок Subscription при чтении основных настроек и настроек рассылок.</param>
        protected void HandleErrors(IList<NoCriticalError> noCriticalErrors)
        {
            // Only errors whose Exception is a SubscriptionErrorException are traced, with the
            // subscription name and the full exception text as format arguments. Any other
            // non-critical error is dropped without a trace.
            SubscriptionErrorException subscriptionException = null;

            foreach (NoCriticalError noCriticalError in noCriticalErrors)
            {
                subscriptionException = noCriticalError.Exception as SubscriptionErrorException;

                if (subscriptionException != null)
                {
                    string logMessage = Properties.Resources.SubscriptionErrorLoadingSubscriptionConfiguration;

                    Trace.TraceError(logMessage, subscriptionException.SubscriptionName, subscriptionException.ToString());
                }
            }

            // This clears the caller's own list, including entries that were not logged. After a
            // call from TryLoadConfiguration, the configurator's NoCriticalErrors is empty.
            noCriticalErrors.Clear();
        }

        /// <summary>
        /// Запустить рассылка всех отчетов.
        /// </summary>
        protected void InternalStart(ChangeReporterConfigurator.ChangeReporterConfigurator configurator, IEnumerable<SubscriptionModel> subscriptions, System.Threading.CancellationToken cancellationToken, IEventLogger logger)
        {
            Trace.TraceInformation("CommonReportsService: SubscriptionStart.");

            // The sender is built before the try block, so an exception from its constructor
            // reaches the caller instead of being traced and passed to OnThrow.
            ReportSubscriptionsSender reportsSender = new ReportSubscriptionsSender(configurator, this.ReportDataDateTimeInterval, logger);

            try
            {
                // The SQL reporting flag only chooses which trace message is written; sending
                // below runs either way. A failure while reading the settings chain is handled by
                // the catch.
                if (!IsSQLReportViewerEnable(configurator))
                {
                    string message = "CommonReportsService: ReportViewer is disabled.";

                    Trace.TraceInformation(message);
                }
                else
                {
                    Trace.TraceInformation("CommonReportsService: ReportViewer is enabled.");
                }

                reportsSender.MailSubscriptions(subscriptions, cancellationToken);

                Trace.TraceInformation("CommonReportsService: SubscriptionEnd.");
            }
            catch (Exception ex)
            {
                // The exception is traced with the SubscriptionFatalError format. If
                // SendErrorsByEmail is set, the whole list is then sent ex.Message, and finally
                // OnThrow is called. If an override of OnThrow throws, that exception leaves
                // InternalStart.
                Trace.TraceError(Properties.Resources.SubscriptionFatalError, ex.ToString());

                if (this.ReportDataDateTimeInterval.SendErrorsByEmail)
                {
                    SendDeliveryReportErrors(subscriptions, reportsSender, ex);
                }

                this.OnThrow(ex.Message, ex);
            }
        }

        /// <summary>
        /// Запустить рассылка отчета.
        /// </summary>
        protected void InternalStart(ChangeReporterConfigurator.ChangeReporterConfigurator configurator, SubscriptionModel subscription, System.Threading.CancellationToken cancellationToken, IEventLogger logger)
        {
            // Same flow as the list overload, but the single subscription goes through
            // MailSubscription, and on failure only it is notified.
            Trace.TraceInformation("CommonReportsService: SubscriptionStart.");

            ReportSubscriptionsSender reportsSender = new ReportSubscriptionsSender(configurator, this.ReportDataDateTimeInterval, logger);

            try
            {
                if (!IsSQLReportViewerEnable(configurator))
                {
                    string message = "CommonReportsService: ReportViewer is disabled.";

                    Trace.TraceInformation(message);
                }
                else
                {
                    Trace.TraceInformation("CommonReportsService: ReportViewer is enabled.");
                }

                reportsSender.MailSubscription(subscription, cancellationToken);

                Trace.TraceInformation("CommonReportsService: SubscriptionEnd.");
            }
            catch (Exception ex)
            {
                Trace.TraceError(Properties.Resources.SubscriptionFatalError, ex.ToString());

                if (this.ReportDataDateTimeInterval.SendErrorsByEmail)
                {
                    SendDeliveryReportErrors(subscription, reportsSender, ex);
                }

                this.OnThrow(ex.Message, ex);
            }
        }

        /// <summary>
        /// Загрузить настройки.
        /// </summary>
        /// <param name="configurator">конфигуратор.</param>
        /// <returns>Результат выполнения.</returns>
        /// <param name="subscriptionId">Id подписки</param>
        /// <param name="logger">логгер.</param>
        protected bool TryLoadConfiguration(IEventLogger logger, Guid? subscriptionId,
            out ChangeReporterConfigurator.ChangeReporterConfigurator configurator)
        {
            // The out value is assigned before loading. When false is returned it may be a partly
            // loaded instance rather than null, so callers should go by the return value.
            configurator = null;

            try
            {
                string dbg = "CommonReportsService: ChangeReporterConfigurator.LoadConfiguration.";

                Trace.TraceInformation(dbg);

                configurator = new ChangeReporterConfigurator.ChangeReporterConfigurator();

                // A non-null id is passed to the LoadConfiguration overload that takes a Guid. A
                // null id uses the parameterless overload.
                if (subscriptionId.HasValue)
                {
                    configurator.LoadConfiguration(subscriptionId.Value);
                }
                else
                {
                    configurator.LoadConfiguration();
                }

                // Non-critical errors do not fail the load: they are traced and cleared, and the
                // method still returns true.
                this.HandleErrors(configurator.NoCriticalErrors);

                dbg = "CommonReportsService: ChangeReporterConfigurator.LoadConfigurationEnd.";

                Trace.TraceInformation(dbg);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Properties.Resources.SubscriptionErrorLoadingConfiguration, ex.ToString());
                // OnThrow runs before the return. The base version is empty, so false comes back,
                // but an override that throws ends the method with its exception.
                this.OnThrow(ex.Message, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Failures while sending the error notice stay inside this method: they are traced and
        /// handed to OnThrow. The message describes this second failure, while the inner exception
        /// is still the original delivery exception ex.
        /// </summary>
        private void SendDeliveryReportErrors(IEnumerable<SubscriptionModel> subscriptions, 
            ReportSubscriptionsSender reportsSender, Exception ex)
        {
            try
            {
                string dbg = "CommonReportsService: SendDeliveryReportErrors.";
                Trace.TraceInformation(dbg);

                reportsSender.SendDeliveryReportErrors(subscriptions, ex.Message);

                dbg = "CommonReportsService: SendDeliveryReportErrors End.";

                Trace.TraceInformation(dbg);
            }
            catch (Exception exi)
            {
                Trace.TraceError(Properties.Resources.SubscriptionErrorSendingFatalError, exi.ToString());
                this.OnThrow(string.Format(Properties.Resources.SubscriptionErrorSendingFatalError, exi.Message), ex);
            }
        }

        /// <summary>
        /// Single-subscription counterpart of the overload above, with the same error handling.
        /// </summary>
        private void SendDeliveryReportErrors(SubscriptionModel subscription,
            ReportSubscriptionsSender reportsSender, Exception ex)
        {
            try
            {
                string dbg = "CommonReportsService: SendDeliveryReportErrors.";
                Trace.TraceInformation(dbg);

                reportsSender.SendDeliveryReportErrors(subscription, ex.Message);

                dbg = "CommonReportsService: SendDeliveryReportErrors End.";

                Trace.TraceInformation(dbg);
            }
            catch (Exception exi)
            {
                Trace.TraceError(Properties.Resources.SubscriptionErrorSendingFatalError, exi.ToString());
                this.OnThrow(string.Format(Properties.Resources.SubscriptionErrorSendingFatalError, exi.Message), ex);
            }
        }

        /// <summary>
        /// Reads the flag through Configuration.Settings.SQLReportingSettings. A null link anywhere
        /// in that chain throws, and InternalStart's catch then handles it.
        /// </summary>
        private bool IsSQLReportViewerEnable(ChangeReporterConfigurator.ChangeReporterConfigurator configurator)
        {
            return configurator.Configuration.Settings.SQLReportingSettings.SQLReportingEnabled;
        }
    }
}
