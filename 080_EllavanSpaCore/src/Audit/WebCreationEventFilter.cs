/*
 * Decides for each audit event whether it should go on to be processed (true) or be dropped
 * (false). A web-provisioned event stores a key of its correlation id and site key in a shared set
 * cache and is itself dropped. Later events carrying the same correlation id and site key are then
 * skipped as possible duplicates. Events with no correlation id or site key, site collection
 * events and web-deleted events pass. Because keys enter the cache only when the provisioning
 * event is seen, events must arrive in time order for the later ones to be matched.
 */
using System;
using System.Globalization;
using System.Linq;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Logging;

using Common.Logging;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Audit
{
    internal sealed class WebCreationEventFilter
        : IEventPreprocessor<Event>, IDisposable
    {
        /// <summary>
        /// Keys of webs seen being provisioned; this class only adds to the set and never removes
        /// from it.
        /// </summary>
        private readonly ISetCache<WebFilterKey> _webCache;

        public WebCreationEventFilter(ISetCache<WebFilterKey> webCache)
        {
            if (webCache == null)
                throw new ArgumentNullException("webCache");

            _webCache = webCache;
        }

        #region IEventPreprocessor<Event> Members

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// must be ordered by datetime because of adding/removing site logic
        /// </summary>
        public bool PreprocessEvent(Event obj)
        {
            // A null event is a caller error and throws rather than returning a decision.
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Without a correlation id or a site key no key can be built, so the event is let
            // through unfiltered.
            if (!obj.CorrelationId.HasValue)
            {
                Log.WarnFormat(CultureInfo.InvariantCulture, "REPORT THIS MESSAGE AS A BUG! Event has no Correlation Id property - {0}", LogUtils.GetEventInfo(obj));
                return true; // shouldn't happen
            }

            if (obj.SiteKey == null)
            {
                Log.WarnFormat(CultureInfo.InvariantCulture, "REPORT THIS MESSAGE AS A BUG! Event has no Site Key property - {0}", LogUtils.GetEventInfo(obj));
                return true; // shouldn't happen
            }

            // Site collection events skip the cache entirely: they neither add a key nor get
            // checked against one.
            if (obj is SiteCollectionEvent)
                return true; // pass only webevents

            // Example: a provisioning event with correlation id C on site S adds (C, S); a later
            // event with C and S is skipped, while one with correlation id D passes.
            var key = new WebFilterKey(obj.CorrelationId.Value, obj.SiteKey);

            var webEvent = obj as WebSiteEvent;
            if (webEvent != null)
            {
                // Other WebSiteEvent operations fall through to the cache check below, like
                // non-web events.
                switch (webEvent.Operation)
                {
                    case WebAuditOperation.WebProvisioned:
                        Log.InfoFormat(CultureInfo.InvariantCulture, "Adding web mapping to web cache: CorrelationId = {0}, SiteGuid = {1}", key.CorrelationId, key.Key.Id);
                        _webCache.Add(key);
                        return false; // we don't need to render this event

                    case WebAuditOperation.WebDeleted:
                        return true; //on web deleted removing is ineffective - correlation id - is a unique value, and no events would be skiped after that
                }
            }

            bool needProcess = !_webCache.Contains(key);

            if (!needProcess)
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "Skiping event as possible duplicating - {0}", LogUtils.GetEventInfo(obj));
            }

            return needProcess;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release here; the cache is passed in and is not disposed.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion
    }

    /// <summary>
    /// Cache key pairing the correlation id held by the base key with a site key; two keys are
    /// equal only when both parts match.
    /// </summary>
    internal class WebFilterKey
        : AuditEventFilterKey, IEquatable<WebFilterKey>
    {
        private readonly SiteKey _sk;

        public WebFilterKey(Guid correlationId, SiteKey sk)
            : base(correlationId)
        {
            _sk = sk;
        }

        public SiteKey Key
        {
            get { 
                return _sk; 
            }
        }

        #region IEquatable<WebFilterKey> Members

        public bool Equals(WebFilterKey other)
        {
            // Key is dereferenced without a check; PreprocessEvent builds keys only after it has
            // passed events that lack a site key, so it is set in that path.
            return other != null && base.Equals(other) && Key.Equals(other.Key);
        }

        #endregion

        public override int GetHashCode()
        {
            // XOR of both parts' hashes, so keys that are equal under Equals also hash equally.
            return base.GetHashCode() ^ Key.GetHashCode();
        }
    }
}
