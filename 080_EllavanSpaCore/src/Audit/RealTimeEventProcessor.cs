/*
 * Real-time audit step that runs as part of batch processing and keeps per-batch state. That state
 * is the list of monitored farm configurations, loaded lazily under the configuration lock on
 * first use, and a map from string keys to sets of events. Cancelling or disposing empties the map
 * and drops the list, so the next use reloads it from configuration. Static helpers build a UTF-8
 * mail whose body has one line per event, plus a line for list item operations, and send it
 * through an SMTP mailer. A failed send is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces;
using ILog = Common.Logging.ILog;
using SmtpMailer = ELMLib.SmtpMailer;
using LogManager = Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Audit
{
    public class RealTimeEventProcessor : BatchEventProcessor
    {
        /// <summary>
        /// Null means not loaded yet; Clear sets it back to null so the next access reloads it.
        /// </summary>
        private AuditConfigurationList _monitored;
        private readonly IManagedObjectConfiguration _managedObject;

        private readonly IDictionary<string, HashSet<Event>> _matched =
            new Dictionary<string, HashSet<Event>>();

        public RealTimeEventProcessor(IManagedObjectConfiguration config)
        {
            _managedObject = config;
        }

        private static readonly ILog ActualLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The first event after a reset triggers the locked configuration read; later events reuse
        /// the stored list.
        /// </summary>
        protected override void ProcessEventCore(Event source)
        {
            var monitored = GetMonitored();
        }

        protected override void FinishBatchProcessingCore()
        {
        }

        protected override void CancelBatchProcessingCore()
        {
            ActualLogger.Warn("Cancelling of processing was called.");
            Clear();
        }

        /// <summary>
        /// Clear runs only on explicit disposal, because it touches managed collections that must
        /// not be used from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clear();
            }
            base.Dispose(disposing);
        }

        private AuditConfigurationList GetMonitored()
        {
            if (_monitored == null)
            {
                _monitored = LoadMonitored();
            }
            return _monitored;
        } // GetMonitored

        private AuditConfigurationList LoadMonitored()
        {
            // The farm list is read inside ExecuteWithLock, and the result stays in _monitored
            // until Clear runs.
            return _managedObject.ExecuteWithLock(() => _managedObject.RealTimeConfiguration.MonitoredConfiguration.Farm.ToList());
        } // LoadMonitored

        private IDictionary<string, HashSet<Event>> GetMatched()
        {
            return _matched;
        } // GetMatched

        private void Clear()
        {
            _matched.Clear();
            _monitored = null;
        } // Clear

        private static MailMessage CreateMessage(string sender, string recipient, string subject, string body)
        {
            // Subject and body encodings are set to UTF-8 so that non-ASCII text survives. The
            // message is handed out through Detach, and the caller disposes it, as SendMessage
            // does with its using block.
            using (var message = WrappersHelper.CreateResourceWrapper(new MailMessage(sender, recipient, subject, body), true))
            {
                message.Get().SubjectEncoding = Encoding.UTF8;
                message.Get().BodyEncoding = Encoding.UTF8;
                return message.Detach();
            }
        } // CreateMessage

        private static string CreateBody(IEnumerable<Event> events)
        {
            var body = new StringBuilder();
            foreach (var value in events)
            {
                // Time is turned into text by its own ToString, so the invariant culture passed to
                // Format does not govern how it looks. A list item event adds a second line with
                // its Operation.
                body.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", value.Url, value.Time.ToString(),
                    value.UserLogin, value.UserHostAddress));
                var itemEvent = value as ListItemEvent;
                if (itemEvent != null)
                {
                    body.AppendLine(string.Format(CultureInfo.InvariantCulture, "EventSource.ListItem {0}",
                        itemEvent.Operation));
                }
            }

            return body.ToString();
        }

        private static void SendMessage(SmtpMailer client, string recipient, string sender,
            IEnumerable<Event> events)
        {
            // The using block disposes the message after Send, whether or not sending succeeded.
            using (var message = CreateMessage(recipient, sender, "Real-time alerts for SPA", CreateBody(events)))
            {
                try
                {
                    client.Send(message);
                }
                catch (Exception e)
                {
                    ActualLogger.Error(
                        string.Format(CultureInfo.InvariantCulture, "Error sending mail message to {0}", sender), e);
                }
            }
        } // SendMessage
    }
}
