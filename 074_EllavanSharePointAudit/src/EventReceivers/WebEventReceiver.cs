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
    /// Web Event Receiver
    /// </summary>
    public class WebEventReceiver : SPWebEventReceiver
    {
        #region Static Fields

        /// <summary>
        /// Site collection deleted cache
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, SiteCollectionCacheData> deletedSites =
            new ConcurrentDictionary<Guid, SiteCollectionCacheData>();

        /// <summary>
        /// Web deleted cache
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, WebSiteCacheData> deletedWebs =
            new ConcurrentDictionary<Guid, WebSiteCacheData>();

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
        /// Initializes a new instance of the <see cref="WebEventReceiver"/> class.
        /// </summary>
        public WebEventReceiver()
        {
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

        #region Public Methods and operators

        /// <summary>
        /// Event that triggered when site is deleting
        /// </summary>
        /// <param name="properties">Site properties</param>
        public override void SiteDeleting(SPWebEventProperties properties)
        {
            // As with lists, a correlation token lets SiteDeleted find the cached details. Without
            // one, the deletion is handled at once by the same factory SiteDeleted uses.
            if (CorrelationIdHelper.GetCurrentCorrelationToken().HasValue)
            {
                // Site collection events are never filtered; NoValidate always returns true.
                EventReceiverHelper.AddEventDataToCache<SPWebEventProperties, SiteCollectionCacheData>(properties, SPEventReceiverType.SiteDeleting, base.SiteDeleting, NoValidate, this.GetDeletedSiteCollectionCacheData, deletedSites);
            }
            else
            {
                // GetDeletedSiteCollectionEvent reads only the cache, so on this path it finds no
                // entry unless one was stored earlier, and then produces no record.
                ProcessSiteCollectionEvent(properties, SPEventReceiverType.SiteDeleted, base.SiteDeleting, this.GetDeletedSiteCollectionEvent);
            }
        }

        /// <summary>
        /// Event that triggered when site is deleted
        /// </summary>
        /// <param name="properties">Site properties</param>
        public override void SiteDeleted(SPWebEventProperties properties)
        {
            ProcessSiteCollectionEvent(properties, SPEventReceiverType.SiteDeleted, base.SiteDeleted, this.GetDeletedSiteCollectionEvent);
        }

        /// <summary>
        /// Event that triggered when web is adding
        /// </summary>
        /// <param name="properties">Web properties</param>
        public override void WebAdding(SPWebEventProperties properties)
        {
            // WebAdding and WebProvisioned both use GetWebSiteEvent, so both need properties.Web
            // to be readable.
            ProcessWebSiteEvent(properties, SPEventReceiverType.WebAdding, base.WebAdding, p => this.GetWebSiteEvent(p, WebAuditOperation.WebAdding));
        }

        /// <summary>
        /// Event that triggered when web is provisioned
        /// </summary>
        /// <param name="properties">Web properties</param>
        public override void WebProvisioned(SPWebEventProperties properties)
        {
            ProcessWebSiteEvent(properties, SPEventReceiverType.WebProvisioned, base.WebProvisioned, p => this.GetWebSiteEvent(p, WebAuditOperation.WebProvisioned));
        }

        /// <summary>
        /// Event that triggered when web is deleting
        /// </summary>
        /// <param name="properties">Web properties</param>
        public override void WebDeleting(SPWebEventProperties properties)
        {
            // A web is handled the same way as a list: with a correlation token its details are
            // cached for WebDeleted, otherwise the deletion is recorded now from the live web.
            if (CorrelationIdHelper.GetCurrentCorrelationToken().HasValue)
            {
                EventReceiverHelper.AddEventDataToCache<SPWebEventProperties, WebSiteCacheData>(properties, SPEventReceiverType.WebDeleting, base.WebDeleting, NoValidate, this.GetDeletedWebSiteCacheData, deletedWebs);
            }
            else
            {
                ProcessWebSiteEvent(properties, SPEventReceiverType.WebDeleted, base.WebDeleting, p => this.GetWebSiteEvent(p, WebAuditOperation.WebDeleted));
            }
        }

        /// <summary>
        /// Event that triggered when web is moved
        /// </summary>
        /// <param name="properties">Web properties</param>
        public override void WebMoved(SPWebEventProperties properties)
        {
            // A move yields a single record that holds both RelativeUrl and NewRelativeUrl, both
            // set in SetDefaultProperty.
            ProcessWebSiteEvent(properties, SPEventReceiverType.WebMoved, base.WebMoved, p => this.GetWebSiteEvent(p, WebAuditOperation.WebMoved));
        }

        /// <summary>
        /// Event that triggered when web is deleted
        /// </summary>
        /// <param name="properties">Web properties</param>
        public override void WebDeleted(SPWebEventProperties properties)
        {
            // WebDeleted builds its record from the cache, because the web cannot be read after
            // deletion.
            ProcessWebSiteEvent(properties, SPEventReceiverType.WebDeleted, base.WebDeleted, this.GetDeletedWebSiteEvent);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Process Web site event core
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
        private static void ProcessWebSiteEvent(SPWebEventProperties properties, SPEventReceiverType operation, Action<SPWebEventProperties> preProcessAction, Func<SPWebEventProperties, WebSiteEvent> factory)
        {
            EventReceiverHelper.ProcessEvent<SPWebEventProperties, WebSiteEvent>(properties, operation, preProcessAction, NoValidate, factory);
        }

        /// <summary>
        /// Process site collection event core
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
        private static void ProcessSiteCollectionEvent(
            SPWebEventProperties properties, 
            SPEventReceiverType operation, 
            Action<SPWebEventProperties> preProcessAction, 
            Func<SPWebEventProperties, SiteCollectionEvent> factory)
        {
            EventReceiverHelper.ProcessEvent<SPWebEventProperties, SiteCollectionEvent>(properties, operation, preProcessAction, NoValidate, factory);
        }

        /// <summary>
        /// Internal Get web site event
        /// </summary>
        /// <param name="webKey">
        /// Web site Key
        /// </param>
        /// <param name="properties">
        /// Event properties
        /// </param>
        /// <param name="operation">
        /// Performed operation
        /// </param>
        /// <returns>
        /// Web site event
        /// </returns>
        private WebSiteEvent GetWebSiteEventCore(
            WebSiteKey webKey, 
            SPWebEventProperties properties, 
            WebAuditOperation operation)
        {
            var e = new WebSiteEvent(webKey, operation);

            this.SetDefaultProperty(e, properties);

            return e;
        }

        /// <summary>
        /// Get web site event
        /// </summary>
        /// <param name="properties">
        /// Event properties
        /// </param>
        /// <param name="operation">
        /// Performed operation
        /// </param>
        /// <returns>
        /// Web site event
        /// </returns>
        private WebSiteEvent GetWebSiteEvent(SPWebEventProperties properties, WebAuditOperation operation)
        {
            // The site key ties the web to its site collection and web application, so equal web
            // ids across site collections stay distinct.
            var key = new WebSiteKey(properties.WebId, GetSiteKey(properties));

            var e = this.GetWebSiteEventCore(key, properties, operation);
            // ParentWebId, title, template and URLs come from the live web, so this path only
            // works while the web still exists.
            e.ParentId = properties.Web.ParentWebId;
            e.Title = properties.Web.Title;
            e.Template = GetWebSiteTemplateName(properties.Web);
            e.WebApplicationUrl = GetWebApplicationUrl(properties);
            e.SiteUrl = GetSiteUrl(properties);

            return e;
        }

        private static string GetWebApplicationUrl(SPWebEventProperties properties)
        {
            return EventReceiverHelper.GetDefaultZoneUrl(properties.Web.Site.WebApplication);
        }

        private static string GetSiteUrl(SPWebEventProperties properties)
        {
            return properties.Web.Site.Url;
        }

        /// <summary>
        /// Everything the deleted record needs is captured here, before the web is removed. That
        /// includes the client address, because the request context may be missing when WebDeleted
        /// runs.
        /// </summary>
        private WebSiteCacheData GetDeletedWebSiteCacheData(SPWebEventProperties properties)
        {
            return new WebSiteCacheData
            {
                UniquieId = properties.WebId, 
                ParentWebId = properties.Web.ParentWebId, 
                UserHostAddress = EventReceiverHelper.ClientIPFromRequest(this.context), 
                WebSiteTitle = properties.Web.Title, 
                NewServerRelativeUrl = properties.NewServerRelativeUrl, 
                ServerRelativeUrl = properties.ServerRelativeUrl, 
                SiteId = properties.SiteId, 
                WebApplicationId = properties.Web.Site.WebApplication.Id, 
                TemplateName = GetWebSiteTemplateName(properties.Web),
                WebApplicationUrl = GetWebApplicationUrl(properties),
                SiteUrl = GetSiteUrl(properties)
            };
        }

        /// <summary>
        /// Generates deleted web site event
        /// </summary>
        /// <param name="properties">
        /// Event properties
        /// </param>
        /// <returns>
        /// Deleted web event
        /// </returns>
        private WebSiteEvent GetDeletedWebSiteEvent(SPWebEventProperties properties)
        {
            var data = EventReceiverHelper.TryGetCacheData<WebSiteCacheData>(deletedWebs, properties.EventType, null);

            if (data == null)
            {
                return null;
            }

            // The key is rebuilt from cached ids rather than properties.Web, which no longer
            // exists.
            var key = new WebSiteKey(data.UniquieId, new SiteKey(data.SiteId, data.WebApplicationId));

            var e = this.GetWebSiteEventCore(key, properties, WebAuditOperation.WebDeleted);
            // The address from the current request takes priority; the one captured at WebDeleting
            // is used only when none is available now.
            if (string.IsNullOrEmpty(e.UserHostAddress))
            {
                e.UserHostAddress = data.UserHostAddress;
            }

            // These overwrite the values SetDefaultProperty took from the deleted event's
            // properties with those captured before deletion.
            e.RelativeUrl = data.ServerRelativeUrl;
            e.NewRelativeUrl = data.NewServerRelativeUrl;
            e.Title = data.WebSiteTitle;
            e.ParentId = data.ParentWebId;
            e.Template = data.TemplateName;
            e.WebApplicationUrl = data.WebApplicationUrl;
            e.SiteUrl = data.SiteUrl;

            return e;
        }

        /// <summary>
        /// Set default properties values for web site event
        /// </summary>
        /// <param name="dest">
        /// Destination to copy
        /// </param>
        /// <param name="properties">
        /// Web site event SharePoint properties
        /// </param>
        private void SetDefaultProperty(WebSiteEvent dest, SPWebEventProperties properties)
        {
            dest.Url = properties.FullUrl;
            dest.Time = DateTime.UtcNow;
            dest.UserLogin = properties.UserLoginName;
            dest.UserHostAddress = EventReceiverHelper.ClientIPFromRequest(this.context);
            dest.NewRelativeUrl = properties.NewServerRelativeUrl;
            dest.RelativeUrl = properties.ServerRelativeUrl;
            dest.UserDisplayName = properties.UserDisplayName;
        }

        /// <summary>
        /// Return site template
        /// </summary>
        /// <param name="web">
        /// Web object
        /// </param>
        /// <returns>
        /// Site Template Name
        /// </returns>
        private static string GetWebSiteTemplateName(SPWeb web)
        {
            var site = web.Site;
            // Template names take the form name#configuration, for example "STS#0" for WebTemplate
            // "STS" and Configuration 0. This matches SPWebTemplate.Name.
            var t = web.WebTemplate + "#" + web.Configuration;

            // Each installed language is searched in turn, built-in templates before custom ones,
            // and the first case-insensitive match wins.
            foreach (SPLanguage lang in web.RegionalSettings.InstalledLanguages)
            {
                foreach (SPWebTemplate webTemplate in site.GetWebTemplates((uint)lang.LCID))
                {
                    if (string.Equals(webTemplate.Name, t, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return webTemplate.Title;
                    }
                }

                foreach (SPWebTemplate webTemplate in site.GetCustomWebTemplates((uint)lang.LCID))
                {
                    if (string.Equals(webTemplate.Name, t, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return webTemplate.Title;
                    }
                }
            }

            // If no template matches in any language, the numeric template id is returned, so the
            // result is never null.
            return web.WebTemplateId.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        private SiteCollectionEvent GetDeletedSiteCollectionEvent(SPWebEventProperties properties)
        {
            var data = EventReceiverHelper.TryGetCacheData<SiteCollectionCacheData>(deletedSites, properties.EventType, null);

            if (data == null)
            {
                return null;
            }

            // The key comes from cached ids, because the site collection is gone by the time
            // SiteDeleted runs.
            var e = new SiteCollectionEvent(new SiteKey(data.UniquieId, data.WebApplicationId), SiteAuditOperation.SiteDeleted);
            this.SetDefaultProperty(e, properties);

            if (string.IsNullOrEmpty(e.UserHostAddress))
            {
                e.UserHostAddress = data.UserHostAddress;
            }

            e.UserHostAddress = data.UserHostAddress;
            // The title was captured at SiteDeleting from properties.Web, the web exposed by that
            // event.
            e.Title = data.Title;

            return e;
        }

        /// <summary>
        /// Set default properties values for web site event
        /// </summary>
        /// <param name="dest">
        /// Destination to copy
        /// </param>
        /// <param name="properties">
        /// Web site event SharePoint properties
        /// </param>
        private void SetDefaultProperty(SiteCollectionEvent dest, SPWebEventProperties properties)
        {
            dest.Url = properties.FullUrl;
            dest.Time = DateTime.UtcNow;
            dest.UserLogin = properties.UserLoginName;
            dest.UserHostAddress = EventReceiverHelper.ClientIPFromRequest(this.context);
            dest.NewRelativeUrl = properties.NewServerRelativeUrl;
            dest.RelativeUrl = properties.ServerRelativeUrl;
            dest.UserDisplayName = properties.UserDisplayName;
        }

        /// <summary>
        /// Captured before deletion, as the site collection and its web application can no longer
        /// be read afterwards.
        /// </summary>
        private SiteCollectionCacheData GetDeletedSiteCollectionCacheData(SPWebEventProperties properties)
        {
            return new SiteCollectionCacheData
            {
                UniquieId = properties.SiteId,
                WebApplicationId = properties.Web.Site.WebApplication.Id,
                UserHostAddress = EventReceiverHelper.ClientIPFromRequest(this.context),
                Title = properties.Web.Title
            };
        }

        private static SiteKey GetSiteKey(SPWebEventProperties properties)
        {
            return new SiteKey(properties.SiteId, properties.Web.Site.WebApplication.Id);
        }

        /// <summary>
        /// Web and site collection events are recorded without any filter; only list events skip
        /// hidden items.
        /// </summary>
        private static bool NoValidate(SPWebEventProperties properties, SPEventReceiverType operation)
        {
            return true;
        }

        private class SiteCollectionCacheData
        {
            public SiteCollectionCacheData()
            {
                // Guid.Empty stands for an id that has not been set until the cache data is
                // filled.
                this.UniquieId = Guid.Empty;
            }

            public Guid UniquieId { get; set; }

            public Guid WebApplicationId { get; set; }

            public string Title { get; set; }

            public string UserHostAddress { get; set; }
        }

        /// <summary>
        /// Deleted web site information
        /// </summary>
        private class WebSiteCacheData
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WebSiteCacheData"/> class.
            /// </summary>
            public WebSiteCacheData()
            {
                // Guid.Empty stands for an id that has not been set until
                // GetDeletedWebSiteCacheData fills it.
                this.UniquieId = Guid.Empty;
            }

            /// <summary>
            /// Gets or sets UniquieId
            /// </summary>
            public Guid UniquieId { get; set; }

            /// <summary>
            /// Gets or sets SiteId
            /// </summary>
            public Guid SiteId { get; set; }

            /// <summary>
            /// Gets or sets WebApplicationId
            /// </summary>
            public Guid WebApplicationId { get; set; }

            /// <summary>
            /// Gets or sets ParentWebId
            /// </summary>
            public Guid ParentWebId { get; set; }

            /// <summary>
            /// Gets or sets UserHostAddress
            /// </summary>
            public string UserHostAddress { get; set; }

            /// <summary>
            /// Gets or sets WebSiteTitle
            /// </summary>
            public string WebSiteTitle { get; set; }

            /// <summary>
            /// Gets or sets TemplateName
            /// </summary>
            public string TemplateName { get; set; }

            /// <summary>
            /// Gets or sets ServerRelativeUrl
            /// </summary>
            public string ServerRelativeUrl { get; set; }

            /// <summary>
            /// Gets or sets NewServerRelativeUrl
            /// </summary>
            public string NewServerRelativeUrl { get; set; }

            /// <summary>
            /// Gets or sets WebApplicationUrl
            /// </summary>
            public string WebApplicationUrl { get; set; }

            /// <summary>
            /// Gets or sets SiteUrl
            /// </summary>
            public string SiteUrl { get; set; }
        }
    }
}
