using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Common.Logging;

using Microsoft.SharePoint.Administration.Claims;

using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;

namespace Ellavan.SharePoint.Audit.Omits
{
    /// <summary>
    /// Omitting of change events.
    /// </summary>
    internal class AuditEventExcludeOmitter : SharePointEventExcludeOmitter<EventData>
    {
        /// <summary>
        /// Creates an instance of AuditEventExcludeOmitter.
        /// </summary>
        /// <param name="omitRules"></param>
        /// <param name="webAppHostUrl"></param>
        /// <param name="webAppAlternateUrls"></param>
        /// <param name="logger"></param>
        public AuditEventExcludeOmitter(HashSet<OmitRule> omitRules, string webAppHostUrl, HashSet<AlternateUrl> webAppAlternateUrls, ILog logger)
            : base(omitRules, "Audit", webAppHostUrl, webAppAlternateUrls, logger)
        {
        }

        /// <summary>
        /// Get omit rules.
        /// </summary>
        /// <returns>The collection of omit rules.</returns>
        protected override HashSet<OmitRule> GetOmitRules()
        {
            return this.GetChangesOmits();
        }

        /// <summary>
        /// Url from an event.
        /// </summary>
        /// <param name="eventData"></param>
        /// <returns>Return URL from an event.</returns>
        protected override string GetUrl(EventData eventData)
        {
            return eventData.Event.Url;
        }

        /// <summary>
        /// Login name of an user from an event.
        /// </summary>
        /// <param name="eventData">The event data.</param>
        /// <returns>Login name of an user from an event.</returns>
        protected override string GetLoginName(EventData eventData)
        {
            return eventData.Event.UserLogin;
        }
    }

    /// <summary>
    /// Omitting of security events.
    /// </summary>
    internal class SecurityEventExcludeOmitter : SharePointEventExcludeOmitter<SecurityEvent>
    {
        /// <summary>
        /// Creates an instance of SecurityEventExcludeOmitter.
        /// </summary>
        /// <param name="omitRules"></param>
        /// <param name="webAppHostUrl"></param>
        /// <param name="webAppAlternateUrls"></param>
        /// <param name="logger"></param>
        public SecurityEventExcludeOmitter(HashSet<OmitRule> omitRules, string webAppHostUrl, HashSet<AlternateUrl> webAppAlternateUrls, ILog logger)
            : base(omitRules, "Security", webAppHostUrl, webAppAlternateUrls, logger)
        {
        }

        /// <summary>
        /// Get omit rules.
        /// </summary>
        /// <returns>The collection of omit rules.</returns>
        protected override HashSet<OmitRule> GetOmitRules()
        {
            return this.GetChangesOmits();
        }

        /// <summary>
        /// Url from an event.
        /// </summary>
        /// <param name="spEvent"></param>
        /// <returns>Return URL from an event.</returns>
        protected override string GetUrl(SecurityEvent spEvent)
        {
            var eventInfo = spEvent as ISharePointObjectInfo;
            if (null != eventInfo)
            {
                return eventInfo.Url;
            }

            var roleBreak = spEvent as RoleBreakInheritanceEvent;
            if (null != roleBreak)
            {
                return roleBreak.Url;
            }

            return spEvent.SiteUrl;
        }

        /// <summary>
        /// Login name of an user from an event.
        /// </summary>
        /// <param name="spEvent">The event data.</param>
        /// <returns>Login name of an user from an event.</returns>
        protected override string GetLoginName(SecurityEvent spEvent)
        {
            return spEvent.User.LoginName;
        }
    }

    /// <summary>
    /// Omitting of SharePoint events.
    /// </summary>
    internal abstract class SharePointEventExcludeOmitter<T>
        where T : class
    {
        private static readonly string wildCard = "*";
        private readonly string eventTypeName;
        protected readonly HashSet<OmitRule> omitRules;

        /// <summary>Node from Web Application Additional Settings.</summary>
        private readonly HashSet<AlternateUrl> webAppAlternateUrls;

        /// <summary>Node from Web Application Additional Settings.</summary>
        private readonly string webAppHostUrl;
        protected readonly ILog logger;

        protected abstract HashSet<OmitRule> GetOmitRules();

        protected abstract string GetUrl(T spEvent);

        protected abstract string GetLoginName(T spEvent);

        /// <summary>
        /// Create an instance of SharePointEventExcludeOmitter.
        /// </summary>
        /// <param name="omitRules">The collection of the omit rules.</param>
        /// <param name="eventTypeName">Name of the type of the event.</param>
        /// <param name="webAppHostUrl">The host URL of the web application.</param>
        /// <param name="webAppAlternateUrls">The collection of alternative URLs that exist for a web application .</param>
        /// <param name="logger">Logger.</param>
        protected SharePointEventExcludeOmitter(
            HashSet<OmitRule> omitRules,
            string eventTypeName,
            string webAppHostUrl,
            HashSet<AlternateUrl> webAppAlternateUrls,
            ILog logger)
        {
            this.webAppHostUrl = Throw.IfNullElseReturn(webAppHostUrl, nameof(webAppHostUrl));
            this.webAppAlternateUrls = Throw.IfNullElseReturn(webAppAlternateUrls, nameof(webAppAlternateUrls));
            this.omitRules = Throw.IfNullElseReturn(omitRules, nameof(omitRules));
            this.logger = Throw.IfNullElseReturn(logger, nameof(logger));
            this.eventTypeName = Throw.IfNullElseReturn(eventTypeName, nameof(eventTypeName));
        }

        /// <summary>
        /// Determine should omit of SP event (throw away this event).
        /// </summary>
        /// <param name="spAuditEvent">The SP audit event.</param>
        /// <returns>Status of omitting an event.</returns>
        public bool IsOmitEvent(T spAuditEvent)
        {
            return this.omitRules.Any() && this.IsSharePointEventFilteredByExcludedOmits(spAuditEvent);
        }

        /// <summary>
        /// Determine if the event should not be written as change event because it is received from auditor's service account
        /// </summary>
        /// <param name="spAuditEvent">SharePoint audit event to be checked</param>
        /// <returns>False if event should not be omitted</returns>
        private bool IsSharePointEventFilteredByExcludedOmits(T spAuditEvent)
        {
            Throw.IfNullElseReturn(spAuditEvent, nameof(spAuditEvent));

            foreach (var rule in GetOmitRules())
            {
                var loginName = GetLoginNameWithoutClaims(GetLoginName(spAuditEvent));
                if (IsOmitByAccount(loginName, rule.WhoOmit))
                {
                    var url = GetUrl(spAuditEvent);
                    if (this.IsOmitByUrl(url, rule.UrlOmit))
                    {
                        this.TraceOmittedEvent(rule.WhoOmit, rule.UrlOmit, loginName, url);
                        return true;
                    }
                }
            }

            return false;
        }

        private void TraceOmittedEvent(string whoOmit, string urlOmit, string loginName, string url)
        {
            if (this.logger.IsInfoEnabled)
            {
                this.logger.InfoFormat(
                    CultureInfo.InvariantCulture,
                    "Exclude {0} event by omit: account = {1}; url = {2}. LoginName: {3}, URL: {4}",
                    this.eventTypeName,
                    whoOmit,
                    urlOmit,
                    loginName,
                    url
                );
            }
        }

        private static bool IsOmitByAccount(string loginName, string excludedAccount)
        {
            return excludedAccount == wildCard || RegexUtils.IsMatchWildcard(excludedAccount, loginName);
        }

        private bool IsOmitByUrl(string url, string excludedUrl)
        {
            return excludedUrl == wildCard
                   || RegexUtils.IsMatchWildcard(excludedUrl, url)
                   || this.IsOmitByAlternateUrls(url, excludedUrl);
        }

        private bool IsOmitByAlternateUrls(string url, string excludedUrl)
        {
            if (excludedUrl == wildCard)
            {
                return true;
            }

            string hostUrl = this.webAppHostUrl;
            if (!hostUrl.EndsWith("/"))
            {
                hostUrl += "/";
            }

            if (!url.Contains(hostUrl))
            {
                return false;
            }

            foreach (var alternateUrl in this.webAppAlternateUrls)
            {
                string alternateHostUrl = alternateUrl.Url;
                if (!alternateHostUrl.EndsWith("/"))
                {
                    alternateHostUrl += "/";
                }

                string alternateUri = url.Replace(hostUrl, alternateHostUrl);

                if (RegexUtils.IsMatchWildcard(excludedUrl, alternateUri))
                {
                    return true;
                }
            }

            return false;
        }

        // Returns auditor LoginName without claims
        private string GetLoginNameWithoutClaims(string loginName)
        {
            string without = loginName;
            if (loginName == null || !SPClaimProviderManager.IsEncodedClaim(loginName)) return without;

            try
            {
                if (SPClaimProviderManager.IsEncodedClaim(loginName))
                {
                    SPClaim claim = SPClaimProviderManager.Local.DecodeClaim(loginName);

                    switch (SPOriginalIssuers.GetIssuerType(claim.OriginalIssuer))
                    {
                        case SPOriginalIssuerType.Unknown:
                        case SPOriginalIssuerType.ClaimProvider:
                        case SPOriginalIssuerType.Forms:
                        case SPOriginalIssuerType.SecurityTokenService:
                        case SPOriginalIssuerType.TrustedProvider:
                            without = claim.Value;
                            break;
                        case SPOriginalIssuerType.Windows:
                            without = SPClaimProviderManager.Local.ConvertClaimToIdentifier(loginName);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception e)
            {
                if (this.logger.IsWarnEnabled)
                {
                    this.logger.WarnFormat(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Can not get sharepoint user login '{0}' without claims.",
                            loginName),
                        e);
                }
            }
            return without;
        }

        /// <summary>
        /// Gets the collection of omits for changes.
        /// </summary>
        /// <returns>The collection of omits for changes.</returns>
        protected HashSet<OmitRule> GetChangesOmits()
        {
            return this.omitRules.Where(
                    rule => rule.Action == OmitAction.Change || rule.Action == OmitAction.All)
                               .ConvertToHashSet();
        }

        /// <summary>
        /// Gets the collection of omits for reads.
        /// </summary>
        /// <returns>The collection of omits for reads.</returns>
        protected HashSet<OmitRule> GetReadsOmits()
        {
            return this.omitRules.Where(
                    rule => rule.Action == OmitAction.All || rule.Action == OmitAction.Read)
                               .ConvertToHashSet();
        }
    }

    /// <summary>
    /// Omitting of view events.
    /// </summary>
    internal class ViewEventExcludeOmitter : SharePointEventExcludeOmitter<ViewEvent>
    {
        /// <summary>
        /// Creates an instance of ViewEventExcludeOmitter.
        /// </summary>
        /// <param name="omitRules"></param>
        /// <param name="webAppHostUrl"></param>
        /// <param name="webAppAlternateUrls"></param>
        /// <param name="logger"></param>
        public ViewEventExcludeOmitter(HashSet<OmitRule> omitRules, string webAppHostUrl, HashSet<AlternateUrl> webAppAlternateUrls, ILog logger)
            : base(omitRules, "View", webAppHostUrl, webAppAlternateUrls, logger)
        {
        }

        /// <summary>
        /// Get omit rules.
        /// </summary>
        /// <returns>The collection of omit rules.</returns>
        protected override HashSet<OmitRule> GetOmitRules()
        {
            return this.GetReadsOmits();
        }

        /// <summary>
        /// Url from an event.
        /// </summary>
        /// <param name="spEvent"></param>
        /// <returns>Return URL from an event.</returns>
        protected override string GetUrl(ViewEvent spEvent)
        {
            return spEvent.Url;
        }

        /// <summary>
        /// Login name of an user from an event.
        /// </summary>
        /// <param name="spEvent">The event data.</param>
        /// <returns>Login name of an user from an event.</returns>
        protected override string GetLoginName(ViewEvent spEvent)
        {
            return spEvent.User.LoginName;
        }
    }
}
