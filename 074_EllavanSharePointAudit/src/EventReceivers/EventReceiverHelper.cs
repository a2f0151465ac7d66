/*
 * Event receivers use these helpers to turn SharePoint event properties into audit events and hand
 * them to the global event handler. The calling thread's ETW activity id serves as the correlation
 * token. ProcessEvent checks the shared threshold first. It then runs an optional pre-processing
 * step, a validator and a factory, and stamps the result with that token before handling it.
 * AddEventDataToCache runs the same pre-processing and validation steps but stores the factory's
 * output under the current token. TryGetItemFromCache and TryGetCacheData read it back under the
 * token current at their own call, so both sides must run under the same activity id. Further
 * helpers resolve default-zone URLs and list template names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client.ServerRuntime;

using Ellavan.Spa.Common;
using SharePointConnection = Ellavan.Spa.Sit.GroupMembers.SharePointConnection;

namespace Ellavan.SharePoint.Audit.EventReceivers
{
    /// <summary>
    /// Reads the correlation token from the native ETW activity-id API rather than from SharePoint
    /// objects.
    /// </summary>
    internal static class CorrelationIdHelper
    {
        /// <summary>
        /// Control code asking EventActivityIdControl to read, not set, the current thread's
        /// activity id.
        /// </summary>
        public const uint EVENT_ACTIVITY_CTRL_GET_ID = 1;

        /// <summary>
        /// Returns null rather than Guid.Empty, so callers can test HasValue instead of comparing
        /// with an empty guid.
        /// </summary>
        public static Guid? GetCurrentCorrelationToken()
        {
            Guid? result = null;
            Guid correlationToken = Guid.Empty;

            //"EventActivityIdControl" is not a part of root API, therefore there
            //is no .Net managed counterpart.  As such we are forced to do p/invoke.
            uint retVal = NativeMethods.EventActivityIdControl(EVENT_ACTIVITY_CTRL_GET_ID, ref correlationToken);
            // A non-zero return is a Win32 error code, and an empty guid means the thread has no
            // activity id; both cases yield null.
            if (retVal == 0 &&
                correlationToken != Guid.Empty)
            {
                result = correlationToken;
            }

            return result;
        }
    }
}

namespace Ellavan.SharePoint.Audit.EventReceivers
{
    using Microsoft.SharePoint.Administration;
    using Services.Interfaces;

    internal class EventReceiverHelper
    {
        #region Constants

        /// <summary>
        /// A single instance shared by every receiver in the process, so its read counter and
        /// refresh timer count calls across all event types.
        /// </summary>
        private static readonly Common.Logging.ILog logger = SharePointLogManager.GetCurrentClassLogger();
        private static readonly EventsThreshold eventsThreshold = new EventsThreshold();
        
        #endregion Constants

        #region Event Receiver Methods

        /// <summary>
        /// Returns null when there is no HttpContext or request, so callers must accept a null
        /// address.
        /// </summary>
        public static string ClientIPFromRequest(HttpContext ctx)
        {
            if (ctx == null || ctx.Request == null)
            {
                return null;
            }
            return ClientIP.ClientIPFromRequest(ctx.Request);
        }

        /// <summary>
        /// Exceptions are not caught here; when called through ProcessEvent they reach its catch
        /// block.
        /// </summary>
        public static void HandleEvent(Event source)
        {
            EventHandlerFactory.GetGlobalEventHandler().HandleEvent(source);
        }

        /// <summary>
        /// A missing token is logged as an error and leaves eventData as the caller passed it. A
        /// missing cache entry is logged as a warning, and because TryGetValue takes an out
        /// argument, eventData is overwritten even when that lookup fails.
        /// </summary>
        public static bool TryGetItemFromCache<TCacheData>(
            ConcurrentDictionary<Guid, TCacheData> cache,
            SPEventReceiverType operation, ref TCacheData eventData)
        {
            Guid? correlationId = CorrelationIdHelper.GetCurrentCorrelationToken();
            if (!correlationId.HasValue)
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture,
                    "Skip processing of {0} event. Because cannot retrieve correlation id.",
                    operation.ToString());
                return false;
            }

            bool result = cache.TryGetValue(correlationId.Value, out eventData);
            if (!result)
            {
                logger.WarnFormat(CultureInfo.InvariantCulture,
                    "Cannot get stored properties for id {0} for operation {1}.",
                    correlationId.ToString(), operation.ToString());
            }

            return result;
        }

        /// <summary>
        /// Hides whatever the failed lookup wrote into eventData by returning defaultValue on any
        /// failure. With the default null, a missing token or entry yields null.
        /// </summary>
        public static TCacheData TryGetCacheData<TCacheData>(ConcurrentDictionary<Guid, TCacheData> cache,
            SPEventReceiverType operation, TCacheData defaultValue = default(TCacheData))
        {
            TCacheData eventData = defaultValue;
            bool success = TryGetItemFromCache(cache, operation, ref eventData);
            if (!success)
            {
                return defaultValue;
            }

            return eventData;
        }

        /// <summary>
        /// If the list cannot be read, TryGetList gives null and TryGetHiddenProperty returns its
        /// default true. The list is then treated as hidden and the event is not audited.
        /// </summary>
        public static bool IsAuditedList(SPItemEventProperties properties)
        {
            bool isHiddenValue = TryGetHiddenProperty(TryGetList(properties), true);

            // Sometimes SPItemEventProperties does not expose MoreInfo property and does not contain SystemUpdate flag.
            // To avoid matching such events against system events we define them by Hidden property of the lists.
            return !isHiddenValue;
        }

        /// <summary>
        /// A null list returns the default silently, while an exception while reading Hidden is
        /// logged before the default is returned.
        /// </summary>
        public static bool TryGetHiddenProperty(SPList list, bool defaultValue)
        {
            try
            {
                if (list != null)
                {
                    return list.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Cannot get hidden property for list", ex);
            }

            return defaultValue;
        }

        /// <summary>
        /// Any exception, including one from null properties, is logged and turned into null.
        /// </summary>
        public static SPList TryGetList(SPItemEventProperties properties)
        {
            try
            {
                return properties.List;
            }
            catch (Exception ex)
            {
                logger.Warn("Cannot get list property for SPItemEventProperties.", ex);
                return null;
            }
        }

        public static SPList TryGetList(SPListEventProperties properties)
        {
            try
            {
                return properties.List;
            }
            catch (Exception ex)
            {
                logger.Warn("Cannot get list property for SPListEventProperties.", ex);
                return null;
            }
        }

        /// <summary>
        /// Catches every exception so that a failure never propagates out of the receiver. A
        /// threshold of zero turns processing off, and reading NeedProcess may also refresh the
        /// threshold from the farm.
        /// </summary>
        public static void ProcessEvent<TEventProperties, TEvent>(TEventProperties properties,
            SPEventReceiverType operation, Action<TEventProperties> preProcessAction,
            Func<TEventProperties, SPEventReceiverType, bool> validateFunc,
            Func<TEventProperties, TEvent> factory)
            where TEventProperties : SPEventPropertiesBase
            where TEvent : Event
        {
            try
            {
                if (eventsThreshold.NeedProcess)
                {
                    ProcessEventCore<TEventProperties, TEvent>(properties, operation,
                        preProcessAction, validateFunc, factory);
                }
                else
                {
                    LogHelper.WriteLog("Skip write event, time = {0}", DateTime.UtcNow);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format(CultureInfo.InvariantCulture,
                    "Process of {0} event failed", operation.ToString());
                logger.Fatal(message, ex);
            }
        }

        /// <summary>
        /// Pre-processing runs before validation so the validator sees its changes. A false result
        /// from the validator ends processing without a log entry.
        /// </summary>
        private static void ProcessEventCore<TEventProperties, TEvent>(TEventProperties properties,
            SPEventReceiverType operation, Action<TEventProperties> preProcessAction,
            Func<TEventProperties, SPEventReceiverType, bool> validateFunc,
            Func<TEventProperties, TEvent> factory)
            where TEventProperties : SPEventPropertiesBase
            where TEvent : Event
        {
            logger.DebugFormat(CultureInfo.InvariantCulture, "Start processing {0} event",
                operation.ToString());

            if (preProcessAction != null)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Pre processing {0} event",
                    operation.ToString());

                preProcessAction(properties);
            }

            // validateFunc is required: unlike preProcessAction it is called without a null check,
            // and ValidateParameters fits its signature.
            if (!validateFunc(properties, operation))
            {
                return;
            }

            logger.Debug("Try create event object.");
            TEvent eventData = factory(properties);
            if (eventData != null)
            {
                // The token may be null here, and the event is still handled. By contrast, the
                // cache path refuses to store data without a token.
                eventData.CorrelationId = CorrelationIdHelper.GetCurrentCorrelationToken();

                logger.DebugFormat(CultureInfo.InvariantCulture, "Handle of {0} event", operation.ToString());
                HandleEvent(eventData);
            }
            else
            {
                logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Skip handle of {0} event", operation.ToString());
            }

            logger.DebugFormat(CultureInfo.InvariantCulture, "Processing of {0} event finished.",
                operation.ToString());
        }

        /// <summary>
        /// The error message is built before the protected call, so the exception callback can log
        /// it without touching properties again.
        /// </summary>
        public static void AddEventDataToCache<TEventProperties, TCacheData>(TEventProperties properties,
            SPEventReceiverType operation, Action<TEventProperties> preProcessAction,
            Func<TEventProperties, SPEventReceiverType, bool> validateFunc,
            Func<TEventProperties, TCacheData> factory, ConcurrentDictionary<Guid, TCacheData> eventsData)
            where TCacheData : class, new()
        {
            string errorMessage = string.Format(CultureInfo.InvariantCulture,
                "Process of {0} event failed", operation.ToString());

            ExceptionHelper.ExecuteWithHandleException<Exception>(() =>
            {
                AddEventDataToCacheCore(properties, operation, preProcessAction, validateFunc,
                    factory, eventsData);
            }, ex =>
            {
                ExceptionHelper.LogException(logger, ex, errorMessage);
            });
        }

        private static void AddEventDataToCacheCore<TEventProperties, TCacheData>(TEventProperties properties,
            SPEventReceiverType operation, Action<TEventProperties> preProcessAction,
            Func<TEventProperties, SPEventReceiverType, bool> validateFunc,
            Func<TEventProperties, TCacheData> factory, ConcurrentDictionary<Guid, TCacheData> eventsData)
            where TCacheData : class, new()
        {
            if (preProcessAction != null)
            {
                preProcessAction(properties);
            }

            if (!validateFunc(properties, operation))
            {
                return;
            }

            // The token is read before the factory runs, so no cache data is built when there is
            // no key to store it under.
            Guid? correlationId = CorrelationIdHelper.GetCurrentCorrelationToken();
            if (!correlationId.HasValue)
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture,
                    "Skip processing of {0} event. Because cannot retrieve correlation id.",
                    operation.ToString());
                return;
            }

            TCacheData cacheData = factory(properties);
            if (cacheData != null)
            {
                // Stored under the token that TryGetItemFromCache later looks up for the same
                // activity.
                eventsData.AddOrUpdate(correlationId.Value, cacheData);
            }
        }

        /// <summary>
        /// Default validator with the signature ProcessEvent and AddEventDataToCache expect; it
        /// only rejects null properties.
        /// </summary>
        public static bool ValidateParameters<TEventProperties>(TEventProperties properties,
            SPEventReceiverType operation) where TEventProperties : SPEventPropertiesBase
        {
            if (properties == null)
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture,
                    "Skip processing of {0} event. Because properties is null",
                    operation.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the site by id in the Default zone and disposes it through using. The URL is
        /// returned without its trailing slash.
        /// </summary>
        public static string GetSiteUrlForDefaultZone(Guid guid)
        {
            using (SPSite site = new SPSite(guid, SPUrlZone.Default))
            {
                return UrlUtils.GetUrlWithoutLastSlash(site.Url);
            }
        }

        public static string GetDefaultZoneUrl(SPWebApplication webApp)
        {
            Uri responseUri = webApp.GetResponseUri(SPUrlZone.Default);
            // When the web application has no Default-zone response URI, null is passed on to the
            // slash-trimming helper.
            return UrlUtils.GetUrlWithoutLastSlash(responseUri != null ? responseUri.AbsoluteUri : null);
        }

        /// <summary>
        /// Searches list templates first, then document templates, comparing numeric type values.
        /// When neither matches, the number itself is returned, so a type value of 10000 yields
        /// "10000".
        /// </summary>
        public static string GetListTemplateName(SPWeb web, SPListTemplateType template)
        {
            int templateType = (int)template;
            foreach (SPListTemplate listTemplate in web.ListTemplates)
            {
                if (templateType == (int)listTemplate.Type)
                {
                    return listTemplate.Name;
                }
            }
            foreach (SPDocTemplate docTemplate in web.DocTemplates)
            {
                if (templateType == docTemplate.Type)
                {
                    return docTemplate.Name;
                }
            }

            return templateType.ToString(CultureInfo.InvariantCulture);
        }

        public static int GetEventsThreshold()
        {
            // Reading this value counts toward the refresh trigger in the same way that
            // NeedProcess does.
            return eventsThreshold.ThresholdValue;
        }

        #endregion
    }
}
