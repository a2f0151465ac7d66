/*
 * Builds pre-classified log events: every public method returns a new LogEventInfo whose Id comes
 * from an ItemType value, whose Category comes from a Category value and whose Level is fixed per
 * method, with the method's arguments passed as the event's message values in the order shown.
 * Free-text error messages go through Normalize before they are stored, so a null or empty message
 * becomes a resource default and trailing newlines and periods are trimmed. Other values pass
 * through unchanged: names, URLs and file names, and Guids formatted with ToString(). The class
 * holds no mutable state, and no method depends on any other having been called first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Properties;

namespace Ellavan.Spa.Core.Logging
{
    /// <summary>
    /// Each factory returns a freshly allocated LogEventInfo, so a caller that changes the returned
    /// object after creation affects only its own event.
    /// </summary>
    public static class EventsHelper
    {
        /// <summary>
        /// Read only by InvalidSharePointLogTrimPeriodEvent, so the number it formats does not
        /// depend on the thread's current culture.
        /// </summary>
        private static readonly IFormatProvider Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Pairs with GetStopServiceEvent: both log the service name as the only value at Info
        /// level under Category.Service and differ only in the ItemType id.
        /// </summary>
        public static LogEventInfo GetStartServiceEvent(string serviceName)
        {
            return new LogEventInfo(serviceName)
            {
                Id = (int) ItemType.StartService,
                Category = (int) Category.Service,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// The service name is not normalized, so it reaches LogEventInfo exactly as passed,
        /// including null.
        /// </summary>
        public static LogEventInfo GetStopServiceEvent(string serviceName)
        {
            return new LogEventInfo(serviceName)
            {
                Id = (int) ItemType.StopService,
                Category = (int) Category.Service,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// The only factory in this class that uses LogEventLevel.Fatal. The service name comes
        /// first and the normalized error text second.
        /// </summary>
        public static LogEventInfo GetServiceFailedError(string serviceName, string errorMsg)
        {
            return new LogEventInfo(serviceName, Normalize(errorMsg))
            {
                Id = (int) ItemType.ServiceFailed,
                Category = (int) Category.Service,
                Level = LogEventLevel.Fatal
            };
        }

        /// <summary>
        /// Carries only the normalized message with no subject value, so the ItemType id is the
        /// only thing that separates this event from GetConfigurationServiceCommunicationError.
        /// </summary>
        public static LogEventInfo GetCommunicationError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CommunicationError,
                Category = (int) Category.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Same shape and Warning level as GetCommunicationError, with a different ItemType id.
        /// </summary>
        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.ConfigurationServiceCommunicationError,
                Category = (int) Category.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Logged at Error rather than Warning, unlike the other message-only Service events above.
        /// </summary>
        public static LogEventInfo GetSharePointContentEventsReceiverError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.SharePointContentEventsReceiverError,
                Category = (int) Category.Service,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// General catch-all for the Service category, at Error level, with the normalized message
        /// as its only value.
        /// </summary>
        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.UnexpectedError,
                Category = (int)Category.Service,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// First of the Deployment-category events. The URL is logged as given, without
        /// normalization.
        /// </summary>
        public static LogEventInfo GetAgentNotFoundEvent(string centralAdministrationUrl)
        {
            return new LogEventInfo(centralAdministrationUrl)
            {
                Id = (int) ItemType.AgentNotFound,
                Category = (int) Category.Deployment,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Both versions are checked before use because calling ToString on a null Version would
        /// throw a NullReferenceException; the explicit checks report which argument was missing
        /// instead.
        /// </summary>
        public static LogEventInfo GetVersionMismatchEvent(Version expected, Version actual)
        {
            if (expected == null)
                throw new ArgumentNullException("expected");
            if (actual == null)
                throw new ArgumentNullException("actual");

            return new LogEventInfo(expected.ToString(), actual.ToString())
            {
                Id = (int) ItemType.VersionMismatch,
                Category = (int) Category.Deployment,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The value order differs from the parameter names' prominence: the normalized error
        /// message is first, then the target computer name, then the central administration URL.
        /// Only the message is normalized.
        /// </summary>
        public static LogEventInfo GetDeployAgentEvent(string errorMsg, string targetComputer,
                                                       string centralAdministrationUrl)
        {
            return new LogEventInfo(Normalize(errorMsg), targetComputer, centralAdministrationUrl)
            {
                Id = (int) ItemType.CannotDeployAgent,
                Category = (int) Category.Deployment,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// siteKey is checked before its Id is read; every SiteKey-based factory below uses this
        /// same guard and puts the key's Id, as text, ahead of the normalized message.
        /// </summary>
        public static LogEventInfo CannotGetSharePointGroupsEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");
 
            // Only the key's Id is logged, converted with the parameterless ToString.
            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotGetGroupData,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Identical to CannotGetSharePointGroupsEvent apart from the ItemType id.
        /// </summary>
        public static LogEventInfo CannotGetSharePointRolesEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotGetRoleData,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Site-collection warning with only the normalized message as its value.
        /// </summary>
        public static LogEventInfo CannotUpdateSecurityCacheEvent(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CannotUpdateSecurityCache,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// One of three parallel collection-failure warnings (content, security, view) that differ
        /// only by ItemType id.
        /// </summary>
        public static LogEventInfo GetCollectContentEventsUnexpectedError(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CollectContentChangesUnexpectedError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Security-changes counterpart of GetCollectContentEventsUnexpectedError.
        /// </summary>
        public static LogEventInfo GetCollectSecurityEventsUnexpectedError(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CollectSecurityChangesUnexpectedError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// View-events counterpart of GetCollectContentEventsUnexpectedError.
        /// </summary>
        public static LogEventInfo GetCollectViewEventsUnexpectedError(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CollectViewEventsUnexpectedError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// First of the Database-category events; Warning level with the normalized message only.
        /// </summary>
        public static LogEventInfo CannotDeleteAuditArchiveFileEvent(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CannotDeleteAuditArchiveFile,
                Category = (int) Category.Database,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// The forest name is logged first and as given; only the message is normalized.
        /// </summary>
        public static LogEventInfo CannotCreateMembershipProviderEvent(string forestName, string msg)
        {
            return new LogEventInfo(
                                    forestName, Normalize(msg)
                    )
                   {
                       Id = (int) ItemType.CannotCreateMembershipProvider,
                       Category = (int) Category.MembershipProvider,
                       Level = LogEventLevel.Warning
                   };
        }

        /// <summary>
        /// Membership-provider warning carrying just the normalized message.
        /// </summary>
        public static LogEventInfo CannotGetForestNameEvent(string msg)
        {
            return new LogEventInfo(Normalize(msg))
            {
                Id = (int) ItemType.CannotGetForestName,
                Category = (int) Category.MembershipProvider,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Same Category and Level as CannotGetForestNameEvent, with a different ItemType id.
        /// </summary>
        public static LogEventInfo CannotClearMembershipHistoryEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotClearMembershipHistory,
                Category = (int) Category.MembershipProvider,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// General membership-provider warning; unlike the Service catch-all GetUnexpectedError, it
        /// logs at Warning.
        /// </summary>
        public static LogEventInfo GetUnexpectedMembershipsError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.UnexpectedMembershipsError,
                Category = (int) Category.MembershipProvider,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Collapses many resolution errors into one event instead of one event per error.
        /// </summary>
        public static LogEventInfo GetResolveMembershipsErrorEvent(IEnumerable<string> errors)
        {
            // Enumerable.ToArray throws ArgumentNullException when errors is null. An empty
            // sequence joins to "", which Normalize then replaces with the default message.
            var str = string.Join(Environment.NewLine, errors.ToArray());
            // Normalize trims only the end of the joined text, so ["a.", "b."] becomes "a." +
            // NewLine + "b." and then "a." + NewLine + "b": the inner period stays.
            return new LogEventInfo(Normalize(str))
            {
                Id = (int)ItemType.CannotCollectMembership,
                Category = (int)Category.MembershipProvider,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Snapshot collection failure, logged at Error under SiteCollection.
        /// </summary>
        public static LogEventInfo CannotCollectSnapshotEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotCollectSnapshot,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Unlike CannotCollectSnapshotEvent, this failure is filed under Category.Database.
        /// </summary>
        public static LogEventInfo CannotCompareSnapshotChangesEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.CannotCompareSnapshotChanges,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The file name comes first and is not normalized; the message second.
        /// </summary>
        public static LogEventInfo CannotCopyEventsFileToReportEvent(string fileName, string errorMsg)
        {
            return new LogEventInfo(fileName, Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotCopyEventsFileToReport,
                Category = (int) Category.Database,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Database warning carrying only the normalized message.
        /// </summary>
        public static LogEventInfo GetCopyEventsFileToReportUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.CopyEventsFileToReportUnexpectedError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Logged at Error, unlike the neighbouring copy and delete file events, which are
        /// Warnings.
        /// </summary>
        public static LogEventInfo GetMoveSnapshotToRepositoryUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.MoveSnapshotToRepositoryUnexpectedError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Same value layout as CannotCopyEventsFileToReportEvent: file name, then normalized
        /// message.
        /// </summary>
        public static LogEventInfo CannotDeleteEventFileEvent(string fileName, string errorMsg)
        {
            return new LogEventInfo(fileName, Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotDeleteEventFile,
                Category = (int) Category.Database,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Database warning with only the normalized message.
        /// </summary>
        public static LogEventInfo CannotDeleteTemporaryDataEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotDeleteTemporaryData,
                Category = (int) Category.Database,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Report generation failure at Error level under Category.Database.
        /// </summary>
        public static LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.GenerateRepositoryReportUnexpectedError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The collection name is logged first and as given; paired with CannotSaveCacheItemsEvent,
        /// which differs only in ItemType.
        /// </summary>
        public static LogEventInfo CannotLoadCacheItemsEvent(string collectionName, string errorMsg)
        {
            return new LogEventInfo(collectionName, Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotLoadCacheItems,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Save-side twin of CannotLoadCacheItemsEvent.
        /// </summary>
        public static LogEventInfo CannotSaveCacheItemsEvent(string collectionName, string errorMsg)
        {
            return new LogEventInfo(collectionName, Normalize(errorMsg))
            {
                Id = (int)ItemType.CannotSaveCacheItems,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Records an event record that could not be parsed, using raw fields of the source event
        /// rather than an error message; Normalize is not applied here.
        /// </summary>
        public static LogEventInfo GetSharePointEventParseError(
            SiteKey site, CustomSharePointEvent source)
        {
            if (site == null)
                throw new ArgumentNullException("site");
            if (source == null)
                throw new ArgumentNullException("source");

            // The first value is the event's database time, formatted with the invariant culture
            // so the text does not change with the server's regional settings.
            var eventMsg = source.DatabaseTime.ToString(CultureInfo.InvariantCulture);
            // All identifying fields go into one string with short keys. For example, a site Id of
            // 7, item 12 and a null DocLocation would give "sd=7, iid=12, ..., doc=, ...", because
            // string.Format writes null arguments as empty text.
            var eventData = string.Format(
                                          CultureInfo.InvariantCulture,
                                          "sd={0}, iid={1}, itt={2}, uid={3}, doc={4}, data={5}",
                                          site.Id, source.ItemId, source.ItemType, source.UserId, source.DocLocation,
                                          source.EventData);
            // The timestamp and the key/value string become the two message values, in that order.
            return new LogEventInfo(eventMsg, eventData)
            {
                Id = (int) ItemType.ParseSharePointEventError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// One of three per-site collection errors (content, security, view) with the same layout
        /// and Warning level.
        /// </summary>
        public static LogEventInfo GetSharePointContentEventsError(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CollectSharePointContentChangesError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Security counterpart of GetSharePointContentEventsError.
        /// </summary>
        public static LogEventInfo GetSharePointSecurityEventsError(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CollectSharePointSecurityChangesError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// View-events counterpart of GetSharePointContentEventsError.
        /// </summary>
        public static LogEventInfo GetSharePointViewEventsError(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int)ItemType.CollectSharePointViewEventsError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Informational event with a number rather than a message as its only value.
        /// </summary>
        public static LogEventInfo InvalidSharePointLogTrimPeriodEvent(int requiredPeriod)
        {
            // Invariant formatting keeps the digits and the minus sign stable; for example, 30 is
            // written as "30" and -1 as "-1".
            return new LogEventInfo(requiredPeriod.ToString(Culture))
            {
                Id = (int) ItemType.InvalidSharePointLogTrimPeriod,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Same SiteKey guard and layout as the other site events, but at Error level.
        /// </summary>
        public static LogEventInfo CannotGetSharePointSiteConfigurationError(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotGetSharePointSiteConfiguration,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Takes a Guid, so no null check is needed. Guid.ToString() writes the 36-character
        /// hyphenated form.
        /// </summary>
        public static LogEventInfo InvalidSiteCollectionSecurityConfigurationEvent(Guid siteId)
        {
            return new LogEventInfo(siteId.ToString())
                   {
                       Id = (int)ItemType.InvalidSiteCollectionSecurityConfiguration,
                       Category = (int)Category.SiteCollection,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// Audit-view counterpart of InvalidSiteCollectionSecurityConfigurationEvent with the same
        /// Guid-only value.
        /// </summary>
        public static LogEventInfo InvalidSiteCollectionAuditViewConfigurationEvent(Guid siteId)
        {
            return new LogEventInfo(siteId.ToString())
            {
                Id = (int)ItemType.InvalidSiteCollectionAuditViewConfiguration,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Add failures for site configuration are logged at Error level.
        /// </summary>
        public static LogEventInfo CannotAddSiteConfigurationEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotAddSiteConfiguration,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Same as CannotAddSiteConfigurationEvent, with the operations ItemType id.
        /// </summary>
        public static LogEventInfo CannotAddSiteOperationsEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotAddSiteOperations,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The matching remove failure is logged at Info, not Error as the add failure is.
        /// </summary>
        public static LogEventInfo CannotRemoveSiteConfigurationEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotRemoveSiteConfiguration,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Info-level twin of CannotRemoveSiteConfigurationEvent for site operations.
        /// </summary>
        public static LogEventInfo CannotRemoveSiteOperationsEvent(SiteKey siteKey, string errorMsg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotRemoveSiteOperations,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Database error carrying only the normalized message.
        /// </summary>
        public static LogEventInfo GetOpenReaderError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.OpenReaderError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Same shape as GetOpenReaderError with its own ItemType id.
        /// </summary>
        public static LogEventInfo GetLoadRecordError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.LoadRecordError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Although the name refers to the audit archive, this event is filed under
        /// Category.Service, not Database.
        /// </summary>
        public static LogEventInfo CannotStoreEventsToAuditArchiveEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotStoreEventsToAuditArchive,
                Category = (int) Category.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// The "not found" form logs only the URL; GetWebApplicationByUrlUnexpectedError adds the
        /// error text. The same pairing holds for the parent web application, site collection and
        /// web site events below.
        /// </summary>
        public static LogEventInfo CannotGetWebApplicationByUrlEvent(string url)
        {
            return new LogEventInfo(url)
            {
                Id = (int) ItemType.CannotGetWebApplication,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The URL is logged first and as given; the message second and normalized.
        /// </summary>
        public static LogEventInfo GetWebApplicationByUrlUnexpectedError(string url, string errorMsg)
        {
            return new LogEventInfo(url, Normalize(errorMsg))
            {
                Id = (int)ItemType.GetWebApplicationUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Enumeration failure with no subject value, only the normalized message.
        /// </summary>
        public static LogEventInfo GetWebApplicationsUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.GetWebApplicationsUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Logs the site URL whose parent web application could not be found.
        /// </summary>
        public static LogEventInfo CannotGetParentWebApplicationEvent(string siteUrl)
        {
            return new LogEventInfo(siteUrl)
            {
                Id = (int) ItemType.CannotGetParentWebApplication,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The site URL comes first and the normalized error second.
        /// </summary>
        public static LogEventInfo GetParentWebApplicationUnexpectedError(string siteUrl, string errorMsg)
        {
            return new LogEventInfo(siteUrl, Normalize(errorMsg))
            {
                Id = (int)ItemType.GetParentWebApplicationUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// "Not found" form for a site collection: the URL only.
        /// </summary>
        public static LogEventInfo CannotGetSiteCollectionByUrlEvent(string url)
        {
            return new LogEventInfo(url)
            {
                Id = (int) ItemType.CannotGetSiteCollectionUrl,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The URL comes first and the normalized error second.
        /// </summary>
        public static LogEventInfo GetSiteCollectionByUrlUnexpectedError(string url, string errorMsg)
        {
            return new LogEventInfo(url, Normalize(errorMsg))
            {
                Id = (int)ItemType.GetSiteCollectionUrlUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// "Not found" form for a web site: the URL only.
        /// </summary>
        public static LogEventInfo CannotGetWebSiteByUrlEvent(string url)
        {
            return new LogEventInfo(url)
            {
                Id = (int)ItemType.CannotGetWebSite,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The URL comes first and the normalized error second.
        /// </summary>
        public static LogEventInfo GetWebSiteByUrlUnexpectedError(string url, string errorMsg)
        {
            return new LogEventInfo(url, Normalize(errorMsg))
            {
                Id = (int)ItemType.GetWebSiteUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The web application Guid is formatted with ToString() and logged ahead of the normalized
        /// message.
        /// </summary>
        public static LogEventInfo GetSiteCollectionsUnexpectedError(Guid webApplicationId, string errorMsg)
        {
            return new LogEventInfo(webApplicationId.ToString(), Normalize(errorMsg))
            {
                Id = (int)ItemType.GetSiteCollectionsUnexpectedError,
                Category = (int)Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Error-level site event carrying only the normalized message.
        /// </summary>
        public static LogEventInfo CannotGetCentralAdministrationEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.CannotGetCentralAdministration,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Unlike the other factories, the event Id is supplied by the caller rather than taken
        /// from ItemType, so any int becomes the Id unchanged.
        /// </summary>
        public static LogEventInfo GetSnapshotDataError(int eventId, Guid id, string errorMsg)
        {
            return new LogEventInfo(id.ToString(), Normalize(errorMsg))
            {
                Id = eventId,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Produces an object identical to GetSnapshotDataError for the same arguments; only the
        /// method name differs.
        /// </summary>
        public static LogEventInfo GetSnapshotCompareDataError(int eventId, Guid id, string errorMsg)
        {
            return new LogEventInfo(id.ToString(), Normalize(errorMsg))
            {
                Id = eventId,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Three values in order: the web application Guid, the second Guid, then the normalized
        /// message.
        /// </summary>
        public static LogEventInfo GetWebApplicationPermissionPolicyError(Guid webAppId, Guid id, string errorMsg)
        {
            return new LogEventInfo(webAppId.ToString(), id.ToString(), Normalize(errorMsg))
            {
                Id = (int) ItemType.GetWebApplicationPermissionPolicyError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Carries no message values at all; only Id, Category and Level identify it.
        /// </summary>
        public static LogEventInfo InvalidSnapshotEvent()
        {
            return new LogEventInfo()
            {
                Id = (int) ItemType.InvalidSnapshot,
                Category = (int) Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Deployment-category error with no message values.
        /// </summary>
        public static LogEventInfo GetAgentNotDeployedAlreadyEvent()
        {
            return new LogEventInfo()
                   {
                       Id = (int)ItemType.AgentNotDeployedAlready,
                       Category = (int)Category.Deployment,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// Error-level site event carrying only the normalized message.
        /// </summary>
        public static LogEventInfo GetSetRemoteConfigurationError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int) ItemType.SetRemoteConfigurationError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Pairs with GetProviderDisabledEvent: both are value-less Info events under
        /// Category.Service.
        /// </summary>
        public static LogEventInfo GetProviderEnabledEvent()
        {
            return new LogEventInfo()
            {
                Id = (int) ItemType.ProviderEnabled,
                Category = (int) Category.Service,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Disabled counterpart of GetProviderEnabledEvent.
        /// </summary>
        public static LogEventInfo GetProviderDisabledEvent()
        {
            return new LogEventInfo()
                {
                    Id = (int) ItemType.ProviderDisabled,
                    Category = (int) Category.Service,
                    Level = LogEventLevel.Info
                };
        }

        /// <summary>
        /// Value-less Service warning.
        /// </summary>
        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo()
            {
                Id = (int) ItemType.IncompleteSyncTask,
                Category = (int) Category.Service,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Database error carrying only the normalized message.
        /// </summary>
        public static LogEventInfo GetOpenPositionFileError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
            {
                Id = (int)ItemType.OpenPositionFileError,
                Category = (int)Category.Database,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Uses the same SiteKey guard and Id-then-message layout as the other per-site events, at
        /// Warning level.
        /// </summary>
        public static LogEventInfo CannotDeleteSharePointEvents(SiteKey siteKey, string msg)
        {
            if (siteKey == null)
                throw new ArgumentNullException("siteKey");

            var messageId = siteKey.Id;
            return new LogEventInfo(messageId.ToString(), Normalize(msg))
            {
                Id = (int) ItemType.CannotDeleteSharePointEvents,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// First of three events that share the SiteCollection category; this one and
        /// GetCollectSitError are Errors.
        /// </summary>
        public static LogEventInfo GetCollectSitFailed(string error)
        {
            return new LogEventInfo(Normalize(error))
            {
                Id = (int) ItemType.GetCollectSitFailed,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Same category and Error level as GetCollectSitFailed, with its own ItemType id.
        /// </summary>
        public static LogEventInfo GetCollectSitError(string error)
        {
            return new LogEventInfo(Normalize(error))
            {
                Id = (int) ItemType.GetCollectSitError,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// The only one of the three that logs at Warning level.
        /// </summary>
        public static LogEventInfo GetCollectSitWarning(string warning)
        {
            return new LogEventInfo(Normalize(warning))
            {
                Id = (int) ItemType.GetCollectSitWarning,
                Category = (int) Category.SiteCollection,
                Level = LogEventLevel.Warning
            };
        }

        /// <summary>
        /// Also public, so callers can apply the same cleanup elsewhere. It trims trailing line
        /// breaks and periods one at a time and calls itself after each removal, so any mix of them
        /// at the end is removed. For example, "Done." + NewLine + "." becomes "Done." + NewLine,
        /// then "Done.", then "Done".
        /// </summary>
        public static string Normalize(string raw)
        {
            // Both the original empty input and text that becomes empty after trimming land here.
            // For example, "." is trimmed to "", which returns the resource default rather than an
            // empty message. Whitespace-only text is not empty and is kept.
            if (string.IsNullOrEmpty(raw))
                return Resources.EventsHelper_DefaultValueForAnEmptyErrorMsg;

            var result = raw;
            // Only the exact Environment.NewLine sequence is matched. On Windows that is "\r\n",
            // so a lone trailing "\n" there is left in place.
            if (result.EndsWith(Environment.NewLine, StringComparison.OrdinalIgnoreCase))
            {
                // Removes exactly the length of one newline sequence from the end.
                result = result.Remove(result.Length - Environment.NewLine.Length);
                // The recursive call strips any further trailing newlines or periods. Its result
                // is then checked again for a period below, so a result that ends in a newline
                // followed by a period is handled in either order.
                result = Normalize(result);
            }

            // This check runs on the already-trimmed result, so "Error" + NewLine passes the
            // newline branch and arrives here as "Error" with nothing more to remove.
            if (result.EndsWith(@".", StringComparison.OrdinalIgnoreCase))
            {
                // Drops one period. Deeper recursion removes the rest, so "Failed..." takes three
                // calls to become "Failed".
                result = result.Substring(0, result.Length - 1);
                result = Normalize(result);
            }
            // Inner periods and line breaks are never touched. Recursion depth grows by one per
            // trailing character removed.
            return result;
        }
    }
}
