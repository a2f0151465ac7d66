/*
 * Turns SharePoint list add and delete callbacks into ListEvent audit records. Each override
 * passes the event properties, the base handler, a validator and an event factory to
 * EventReceiverHelper. List details are read while the list still exists, in the deleting
 * callback, and kept in the static deletedLists cache. The later ListDeleted callback takes that
 * cached data to fill in Url and Template. When there is no correlation token, the deleting
 * callback builds the delete event straight away.
 */
namespace Ellavan.SharePoint.Audit.EventReceivers
{
    using System;
    using System.Globalization;
    using System.Web;

    using Common.Logging;

    using Microsoft.SharePoint;

    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common;

    /// <summary>
    /// List Event Receiver
    /// </summary>
    public class ListEventReceiver : SPListEventReceiver
    {
        #region Static Fields

        /// <summary>
        /// List deleted cache
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ListCacheData> deletedLists =
            new ConcurrentDictionary<Guid, ListCacheData>();

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Http context
        /// </summary>
        private readonly HttpContext context;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ListEventReceiver"/> class.
        /// </summary>
        public ListEventReceiver()
        {
            // HttpContext.Current is captured here because the receiver has to take the client
            // address from the request later. If this fails, the error is logged and context stays
            // null.
            try
            {
                this.context = HttpContext.Current;
            }
            catch (Exception exception)
            {
                logger.Error("Cannot initailize ListEventReceiver", exception);
            }
        }

        #endregion

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Event that triggered when list is added
        /// </summary>
        /// <param name="properties">List properties</param>
        public override void ListAdded(SPListEventProperties properties)
        {
            // The lambda fixes the audit operation. The factory then needs only the event
            // properties.
            ProcessEvent(properties, SPEventReceiverType.ListAdded, base.ListAdded, p => this.GetListEvent(p, ListAuditOperation.ListAdded));
        }

        /// <summary>
        /// Event that triggered when list is deleted
        /// </summary>
        /// <param name="properties">List properties</param>
        public override void ListDeleted(SPListEventProperties properties)
        {
            // For ListDeleted the factory is GetListDeletedEvent, which depends on data cached
            // earlier in ListDeleting.
            ProcessEvent(properties, SPEventReceiverType.ListDeleted, base.ListDeleted, this.GetListDeletedEvent);
        }

        /// <summary>
        /// Event that triggered before list is deleted
        /// </summary>
        /// <param name="properties">List properties</param>
        public override void ListDeleting(SPListEventProperties properties)
        {
            // When a correlation token is present, the list's Url and Template are cached now,
            // before the list is gone. The ListDeleted callback can then look them up.
            if (CorrelationIdHelper.GetCurrentCorrelationToken().HasValue)
            {
                // The cache entry is built by GetDeletedListEventData and stored in the shared
                // static deletedLists dictionary.
                EventReceiverHelper.AddEventDataToCache<SPListEventProperties, ListCacheData>(properties, SPEventReceiverType.ListDeleting, base.ListDeleting, ValidateParameters, GetDeletedListEventData, deletedLists);
            }
            else
            {
                // Without a token, the delete event is built at once from the live properties. The
                // operation passed is ListDeleted, so IsAuditedItem skips its hidden-list check
                // for this path.
                ProcessEvent(properties, SPEventReceiverType.ListDeleted, base.ListDeleting, p => this.GetListEvent(p, ListAuditOperation.ListDeleted));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Process event core
        /// </summary>
        /// <param name="properties">
        /// SharePoint properties
        /// </param>
        /// <param name="operation">
        /// Processing operation
        /// </param>
        /// <param name="preProcessAction">
        /// Pre process action
        /// </param>
        /// <param name="factory">
        /// Processing factory
        /// </param>
        private static void ProcessEvent(SPListEventProperties properties, SPEventReceiverType operation, Action<SPListEventProperties> preProcessAction, Func<SPListEventProperties, ListEvent> factory)
        {
            // Every list event goes through this wrapper, so ValidateParameters is always the
            // validator that is used.
            EventReceiverHelper.ProcessEvent<SPListEventProperties, ListEvent>(properties, operation, preProcessAction, ValidateParameters, factory);
        }

        /// <summary>
        /// Check is item audited
        /// </summary>
        /// <param name="properties">
        /// Event items
        /// </param>
        /// <param name="operation">
        /// Event occured
        /// </param>
        /// <returns>
        /// Is item valid
        /// </returns>
        private static bool IsAuditedItem(SPListEventProperties properties, SPEventReceiverType operation)
        {
            // Only ListAdded and ListDeleting check whether the list can be resolved and is
            // hidden. For example, a hidden list added by a feature fails here and is not audited.
            if ((operation == SPEventReceiverType.ListAdded) || (operation == SPEventReceiverType.ListDeleting))
            {
                var list = EventReceiverHelper.TryGetList(properties);

                // The result is false when the list cannot be resolved, or when the hidden lookup
                // returns true. That lookup is called with true as its second argument.
                return list != null && !EventReceiverHelper.TryGetHiddenProperty(list, true);
            }

            // All other operations, including ListDeleted, count as audited.
            return true;
        }

        /// <summary>
        /// Validate receiver parameters
        /// </summary>
        /// <param name="properties">
        /// Event items
        /// </param>
        /// <param name="operation">
        /// Event occured
        /// </param>
        /// <returns>
        /// Is parameters valid
        /// </returns>
        private static bool ValidateParameters(SPListEventProperties properties, SPEventReceiverType operation)
        {
            // The shared helper runs its general checks first. The list-specific hidden check runs
            // only if those pass.
            if (!EventReceiverHelper.ValidateParameters(properties, operation))
            {
                return false;
            }

            if (!IsAuditedItem(properties, operation))
            {
                logger.DebugFormat(
                    CultureInfo.InvariantCulture,
                    "Skip processing of {0} list event. Because item is validation properties failed.",
                    operation);

                return false;
            }

            return true;
        }

        #endregion

        private static string GetListTemplateName(SPListEventProperties properties)
        {
            // Reads properties.List.BaseTemplate, so this needs a non-null List.
            return EventReceiverHelper.GetListTemplateName(properties.Web, properties.List.BaseTemplate);
        }

        private ListEvent GetListEvent(SPListEventProperties properties, ListAuditOperation listAuditOperation)
        {
            // The key nests list, web, site and web application ids, so the event names the list's
            // full position in the farm.
            var e = new ListEvent(GetListKey(properties), listAuditOperation);
            this.SetDefaultProperty(e, properties);

            return e;
        }

        private void SetDefaultProperty(ListEvent dest, SPListEventProperties properties)
        {
            // The time is taken when the event object is built, in UTC.
            dest.Time = DateTime.UtcNow;
            dest.UserLogin = properties.UserLoginName;
            dest.UserDisplayName = properties.UserDisplayName;
            // Uses the context captured in the constructor, which can be null.
            dest.UserHostAddress = EventReceiverHelper.ClientIPFromRequest(this.context);
            dest.Title = properties.ListTitle;
            dest.WebUrl = GetWebUrl(properties);
            dest.WebApplicationUrl = GetWebApplicationUrl(properties);
            dest.SiteUrl = GetSiteUrl(properties);
            // List can be null on some callbacks. Url and Template are then left unset, and for
            // deletes they are filled from the cache instead.
            if (properties.List != null)
            {
                dest.Url = GetUrl(properties.List);
                dest.Template = GetListTemplateName(properties);
            }
        }

        private static string GetWebApplicationUrl(SPListEventProperties properties)
        {
            return EventReceiverHelper.GetDefaultZoneUrl(properties.Web.Site.WebApplication);
        }

        private static string GetSiteUrl(SPListEventProperties properties)
        {
            return properties.Web.Site.Url;
        }

        private static string GetWebUrl(SPListEventProperties properties)
        {
            return properties.Web.Url;
        }

        private static ListKey GetListKey(SPListEventProperties properties)
        {
            // The web application id is read through properties.Web.Site, so Web must be
            // available.
            return new ListKey(
                properties.ListId, 
                new WebSiteKey(
                    properties.WebId, 
                    new SiteKey(properties.SiteId, properties.Web.Site.WebApplication.Id)));
        }

        private static ListCacheData GetDeletedListEventData(SPListEventProperties properties)
        {
            // Captured in ListDeleting while properties.List is still readable.
            return new ListCacheData
            {
                Description = properties.List.Description, 
                Url = GetUrl(properties.List), 
                Template = GetListTemplateName(properties)
            };
        }

        private static string GetUrl(SPList list)
        {
            // Event receiver has different values for list.RootFolder.Url when list added and when current list configuration get.
            // So RootFolder.Url can be different for audit event and get snapshot
            return EventFieldProcessor.GetRootFolderUrl(list);
        }

        private ListEvent GetListDeletedEvent(SPListEventProperties properties)
        {
            // A null result means no cached entry was found for this event type. In that case no
            // event is produced.
            var data = EventReceiverHelper.TryGetCacheData<ListCacheData>(deletedLists, properties.EventType, null);

            if (data == null)
            {
                return null;
            }

            // The standard fields still come from the live properties. Only Url and Template are
            // taken from the cache.
            var listEvent = this.GetListEvent(properties, ListAuditOperation.ListDeleted);
            listEvent.Url = data.Url;
            listEvent.Template = data.Template;

            return listEvent;
        }

        /// <summary>
        /// Holds the list details captured before deletion, which cannot be read once the list is
        /// gone.
        /// </summary>
        private class ListCacheData
        {
            public string Description { get; set; }

            public string Url { get; set; }

            public string Template { get; set; }
        }
    }
}
