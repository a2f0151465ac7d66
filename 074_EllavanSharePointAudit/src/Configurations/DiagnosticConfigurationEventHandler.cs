/*
 * Turns audit configuration events into log messages written to a Common.Logging ILog. Each event
 * overload renders its object key through a ToString overload that chains parent keys, then hands
 * the text to a shared private routine. Object errors are first matched against six not-found
 * exception types; a match is logged at the trace level chosen at construction, and other errors
 * are logged as errors. Receiver, security, audit view and retention updates are logged as info
 * when no exception accompanies them and as errors otherwise, and only receiver messages carry the
 * operation tag.
 */
namespace Ellavan.SharePoint.Audit.Configurations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;

    using Ellavan.Spa.Common;
    using EllaVan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.SharePoint.Audit.Services.Interfaces;

    using ILog = Common.Logging.ILog;

    internal sealed class DiagnosticConfigurationEventHandler
        : IAuditConfigurationEventHandler
    {
        private readonly ILog logger;
        private readonly string operationTag;
        /// <summary>
        /// Level used for not-found errors; only Error and Warning produce output, so any other
        /// TraceEventType silences them.
        /// </summary>
        private readonly TraceEventType objectNotFoundTraceLevel;

        public DiagnosticConfigurationEventHandler(ILog log, string operationTag, TraceEventType objectNotFoundTraceLevel)
        {
            // A null tag is stored as empty; the tag appears only as the prefix of receiver update
            // messages.
            if (operationTag == null)
            {
                this.operationTag = string.Empty;
            }
            else
            {
                this.operationTag = operationTag;
            }
            this.logger = log;
            this.objectNotFoundTraceLevel = objectNotFoundTraceLevel;
        }

        private static string ToString(Guid id)
        {
            return string.Format(CultureInfo.InvariantCulture, "Id: {0}", id.ToString());
        }

        private static string ToString(SiteKey siteKey)
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "SiteId: {0}, WebApplicationId: {1}", 
                siteKey.Id.ToString(), 
                siteKey.WebApplicationId.ToString());
        }

        private static string ToString(WebSiteKey key)
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "WebSiteId: {0}, {1}",
                key.Id.ToString(),
                ToString(key.SiteKey));
        }

        /// <summary>
        /// Each key renderer appends its parent's text, so a key reads from the object outward.
        /// Example: a ListKey gives 'ListId: L, WebSiteId: W, SiteId: S, WebApplicationId: A' with
        /// each letter replaced by the matching id.
        /// </summary>
        private static string ToString(ListKey key)
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "ListId: {0}, {1}",
                key.Id.ToString(),
                ToString(key.WebSiteKey));
        }

        private static string ToString(ListItemKey key)
        {
            return string.Format(
                CultureInfo.InvariantCulture, 
                "ListItemId: {0}, {1}",
                key.Id.ToString(),
                ToString(key.ListKey));
        }

        /// <summary>
        /// Each LogError overload receives the result of an 'as' cast. Null means the exception is
        /// not of that type, and returning false lets LogObjectError try the next one. A match logs
        /// the missing object's id with the item key and returns true.
        /// </summary>
        private bool LogError(string objectKey, FarmNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture,
                "Processing item '{0}' failed. Farm with id '{1}' not found.",
                objectKey,
                ToString(ex.FarmId));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        private bool LogError(string objectKey, WebApplicationNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture, 
                "Processing item '{0}' failed. Web application with id '{1}' not found.",
                objectKey,
                ToString(ex.WebApplicationId));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        private bool LogError(string objectKey, SiteNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture, 
                "Processing item '{0}' failed. Site with id '{1}' not found.",
                objectKey,
                ToString(ex.SiteKey));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        private bool LogError(string objectKey, WebSiteNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture, 
                "Processing item '{0}' failed. Web site with id '{1}' not found.",
                objectKey,
                ToString(ex.WebSiteKey));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        private bool LogError(string objectKey, ListNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture, 
                "Processing item '{0}' failed. List with id '{1}' not found.",
                objectKey,
                ToString(ex.ListKey));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        private bool LogError(string objectKey, ListItemNotFoundException ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = string.Format(
                CultureInfo.InvariantCulture, 
                "Processing item '{0}' failed. List item with id '{1}' not found.",
                objectKey,
                ToString(ex.ListItemKey));
            this.LogObjectNotFoundError(msg, ex);
            return true;
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first overload that returns true, so at most one
        /// message is written. The generic error is written only when no not-found type matched,
        /// which includes a null ex, logged without an exception.
        /// </summary>
        private void LogObjectError(string objectKey, Exception ex)
        {
            if (
                !LogError(objectKey, ex as FarmNotFoundException)
                && !LogError(objectKey, ex as WebApplicationNotFoundException)
                && !LogError(objectKey, ex as SiteNotFoundException)
                && !LogError(objectKey, ex as WebSiteNotFoundException)
                && !LogError(objectKey, ex as ListNotFoundException)
                && !LogError(objectKey, ex as ListItemNotFoundException))
            {
                var msg = string.Format(
                    CultureInfo.InvariantCulture,
                    "Cannot processing item '{0}'",
                    objectKey);
                this.LogErrorCore(msg, ex);
            }
        }

        /// <summary>
        /// The configuration argument is not used by any OnObjectError overload; only the key and
        /// exception reach the log.
        /// </summary>
        public void OnObjectError(SiteKey key, Exception ex, SiteAuditConfiguration config)
        {
            this.LogObjectError(ToString(key), ex);
        }

        public void OnObjectError(WebSiteKey key, Exception ex, WebAuditConfiguration config)
        {
            this.LogObjectError(ToString(key), ex);
        }

        public void OnObjectError(ListKey key, Exception ex, ListAuditConfiguration config)
        {
            this.LogObjectError(ToString(key), ex);
        }

        public void OnObjectError(ListItemKey key, Exception ex, ItemAuditConfiguration config)
        {
            this.LogObjectError(ToString(key), ex);
        }

        /// <summary>
        /// Success and failure lines for receiver updates share one layout: the operation tag, the
        /// operation's enum name and the key text.
        /// </summary>
        private void LogSuccessUpdate(string key, AuditOperation operation)
        {
            this.LogInfo(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}: Audit operation '{1}' in object '{2}' complete successful.",
                    this.operationTag, 
                    operation.ToString(),
                    key));
        }

        private void LogErrorUpdate(string key, AuditOperation operation, Exception ex)
        {
            this.LogErrorCore(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}: Audit operation '{1}' in object '{2}' was failed.",
                    this.operationTag, 
                    operation.ToString(),
                    key), 
                ex);
        }

        /// <summary>
        /// The identity converter fits the generic LogUpdateStatus to statuses already typed with
        /// AuditOperation.
        /// </summary>
        public void OnReceiverUpdate(SiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            this.LogUpdateStatus(ToString(key), status, i => i);
        }

        public void OnReceiverUpdate(WebSiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            this.LogUpdateStatus(ToString(key), status, i => i);
        }

        public void OnReceiverUpdate(ListKey key, AuditOperationsStatus<AuditOperation> status)
        {
            this.LogUpdateStatus(ToString(key), status, i => i);
        }

        public void OnReceiverUpdate(ListItemKey key, AuditOperationsStatus<AuditOperation> status)
        {
            this.LogUpdateStatus(ToString(key), status, i => i);
        }

        /// <summary>
        /// Security outcomes are logged without the operation tag; a null ex gives an info line,
        /// otherwise an error carrying the exception.
        /// </summary>
        public void OnSecurityUpdate(SiteKey key, SecurityOperations operations, Exception ex)
        {
            LogSecurityUpdate(ToString(key), operations, ex);
        }

        public void OnSecurityUpdate(WebSiteKey key, SecurityOperations operations, Exception ex)
        {
            LogSecurityUpdate(ToString(key), operations, ex);
        }

        public void OnSecurityUpdate(ListKey key, SecurityOperations operations, Exception ex)
        {
            LogSecurityUpdate(ToString(key), operations, ex);
        }

        /// <summary>
        /// ConfigurationManager's visitor calls this after writing a site collection's retention or
        /// failing to. The value is formatted with the invariant culture, and ex decides between
        /// info and error.
        /// </summary>
        public void OnAuditLogRetentionUpdate(SiteKey key, int value, Exception ex)
        {
            if (ex == null)
            {
                this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Audit log trimming was sucessfuly updated in site collection '{0}'. Retention period: '{1}'", ToString(key), value.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                this.LogErrorCore(string.Format(CultureInfo.InvariantCulture, "Update of audit log trimming was failed in site collection '{0}'. Retention period: '{1}'", ToString(key), value.ToString(CultureInfo.InvariantCulture)), ex);
            }
        }

        /// <summary>
        /// Audit view outcomes print the enabled flag through bool.ToString, so the log shows True
        /// or False.
        /// </summary>
        public void OnViewUpdate(SiteKey key, bool enabled, Exception ex)
        {
            LogAuditViewUpdate(ToString(key), enabled, ex);
        }

        public void OnViewUpdate(WebSiteKey key, bool enabled, Exception ex)
        {
            LogAuditViewUpdate(ToString(key), enabled, ex);
        }

        public void OnViewUpdate(ListKey key, bool enabled, Exception ex)
        {
            LogAuditViewUpdate(ToString(key), enabled, ex);
        }

        /// <summary>
        /// Writes one line per related operation: all successes when status.Exception is null,
        /// otherwise all failures carrying that same exception. An empty operation list logs
        /// nothing. Example: two operations and an exception give two error lines, each with the
        /// exception attached.
        /// </summary>
        private void LogUpdateStatus<TAuditOperation>(
            string key, 
            AuditOperationsStatus<TAuditOperation> status,
            Func<TAuditOperation, AuditOperation> converter)
        {
            if (status.Exception == null)
            {
                status.RelatedOperations.ForEach(delegate(TAuditOperation i)
                {
                    LogSuccessUpdate(key, converter.Invoke(i));
                });
            }
            else
            {
                status.RelatedOperations.ForEach(delegate(TAuditOperation i)
                {
                    LogErrorUpdate(key, converter.Invoke(i), status.Exception);
                });
            }
        }

        private void LogSecurityUpdate(string key, SecurityOperations operations, Exception exception)
        {
            if (exception == null)
            {
                this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Audit of security was sucessfuly updated in object '{0}'. Operations: '{1}'", key, operations.ToString()));
            }
            else
            {
                this.LogErrorCore(string.Format(CultureInfo.InvariantCulture, "Update security in object '{0}' was failed. Operations: '{1}'.", key, operations.ToString()), exception);
            }
        }

        private void LogAuditViewUpdate(string key, bool value,  Exception exception)
        {
            if (exception == null)
            {
                this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Audit of read access was sucessfuly updated in object '{0}'. Value: '{1}'", key, value.ToString()));
            }
            else
            {
                this.LogErrorCore(string.Format(CultureInfo.InvariantCulture, "Set audit of read access in object '{0}' was failed. Value: '{1}'.", key, value.ToString()), exception);
            }
        }

        /// <summary>
        /// The exception is attached only when present, so a null exception yields a plain error
        /// message.
        /// </summary>
        private void LogErrorCore(string msg, Exception ex)
        {
            if (ex != null)
            {
                this.logger.Error(msg, ex);
            }
            else
            {
                this.logger.Error(msg);
            }
        }

        /// <summary>
        /// Only Error and Warning map to logger calls; any other configured level has no matching
        /// case, so the message is dropped without output.
        /// </summary>
        private void LogObjectNotFoundError(string msg, Exception ex)
        {
            switch (this.objectNotFoundTraceLevel)
            {
                case TraceEventType.Error:
                    if (ex != null)
                    {
                        this.logger.Error(msg, ex);
                    }
                    else
                    {
                        this.logger.Error(msg);
                    }
                    break;
                case TraceEventType.Warning:
                    if (ex != null)
                    {
                        this.logger.Warn(msg, ex);
                    }
                    else
                    {
                        this.logger.Warn(msg);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every success message in this handler goes through here at info level.
        /// </summary>
        private void LogInfo(string msg)
        {
            this.logger.Info(msg);
        }
    }
}
