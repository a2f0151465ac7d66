/*
 * Translates configuration objects between two parallel type families: the
 * Ellavan.Spa.Services.Interfaces types and the Ellavan.Spa.Core / Common.Core configuration
 * types, which share names and are told apart by the using aliases above. Most conversions come in
 * mirrored pairs, one per direction. Null arguments are rejected, and flag enums are rebuilt bit
 * by bit. Value enums are mapped case by case and throw InvalidCastException on any value without
 * a case. GetCommonConfiguration combines several of these helpers to flatten a service-side
 * Configuration and its DeploymentData into one CommonConfiguration.
 */
using System;
using System.Globalization;

using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Services.Interfaces;

using CustomAuditItem = Ellavan.Spa.Services.Interfaces.CustomAuditItem;
using CustomConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.CustomAuditItem;
using Recipient = Ellavan.Spa.Common.Core.Configurations.Interfaces.Recipient;
using SharePointObjectType = Ellavan.Spa.Core.Configurations.Interfaces.SharePointObjectType;
using DeployConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.DeployConfiguration;
using ViewAuditConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.ViewAuditConfiguration;
using DeploymentMethod = Ellavan.Spa.Services.Interfaces.DeploymentMethod;
using SharePointEventRetention = Ellavan.Spa.Services.Interfaces.SharePointEventRetention;

namespace Ellavan.Spa.Core.Configurations
{
    public static class ConfigurationConverter
    {
        /// <summary>
        /// Builds the Core audit item through its constructor, passing the URL, the mapped object
        /// type and the rebuilt audit flags in that order.
        /// </summary>
        public static CustomConfiguration CreateAuditItem(Ellavan.Spa.Services.Interfaces.CustomAuditItem source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new CustomConfiguration(
                source.Url,
                GetObjectType(source.ObjectType),
                ToAuditType(source.AuditType)
            );
        }

        /// <summary>
        /// The reverse direction uses an object initializer instead, so the service-side item needs
        /// settable Url, ObjectType and AuditType properties.
        /// </summary>
        public static Ellavan.Spa.Services.Interfaces.CustomAuditItem CreateAuditItem(CustomConfiguration source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Ellavan.Spa.Services.Interfaces.CustomAuditItem
            {
                Url = source.Url,
                ObjectType = GetObjectType(source.ObjectType),
                AuditType = ToAuditType(source.AuditType)
            };
        }

        /// <summary>
        /// Maps by member name, not by numeric value, so the two enums may number their members
        /// differently. Any value other than Farm, WebApplication or SiteCollection, including an
        /// undefined cast integer, reaches the throw.
        /// </summary>
        public static SharePointObjectType GetObjectType(Ellavan.Spa.Services.Interfaces.SharePointObjectType source)
        {
            switch (source)
            {
                case Ellavan.Spa.Services.Interfaces.SharePointObjectType.Farm:
                    return SharePointObjectType.Farm;
                case Ellavan.Spa.Services.Interfaces.SharePointObjectType.WebApplication:
                    return SharePointObjectType.WebApplication;
                case Ellavan.Spa.Services.Interfaces.SharePointObjectType.SiteCollection:
                    return SharePointObjectType.SiteCollection;
            }
            throw new InvalidCastException(ErrorMessage<Ellavan.Spa.Services.Interfaces.SharePointObjectType, SharePointObjectType>(source));
        }

        /// <summary>
        /// Mirror of the overload above, with the same three cases and the same
        /// InvalidCastException for anything else.
        /// </summary>
        public static Ellavan.Spa.Services.Interfaces.SharePointObjectType GetObjectType(SharePointObjectType source)
        {
            switch (source)
            {
                case SharePointObjectType.Farm:
                    return Ellavan.Spa.Services.Interfaces.SharePointObjectType.Farm;
                case SharePointObjectType.WebApplication:
                    return Ellavan.Spa.Services.Interfaces.SharePointObjectType.WebApplication;
                case SharePointObjectType.SiteCollection:
                    return Ellavan.Spa.Services.Interfaces.SharePointObjectType.SiteCollection;
            }
            throw new InvalidCastException(ErrorMessage<SharePointObjectType, Ellavan.Spa.Services.Interfaces.SharePointObjectType>(source));
        }

        /// <summary>
        /// Rebuilds the flag set one bit at a time, so only Errors, Security and Content survive.
        /// Any other bit in x is dropped, and zero maps to zero. Example: Errors|Content yields
        /// Errors|Content on the other type, whatever numbers each enum assigns to those members.
        /// </summary>
        private static SharePointAuditTypes ToAuditType(SharePointAuditType x)
        {
            // Starts from the empty set, so an input with none of the three flags converts to 0
            // rather than to a named member.
            SharePointAuditTypes type = 0;
            if ((x & SharePointAuditType.Errors) != 0)
                type |= SharePointAuditTypes.Errors;
            if ((x & SharePointAuditType.Security) != 0)
                type |= SharePointAuditTypes.Security;
            if ((x & SharePointAuditType.Content) != 0)
                type |= SharePointAuditTypes.Content;
            return type;
        }

        /// <summary>
        /// Inverse of the method above, carrying the same three flags in the opposite direction.
        /// </summary>
        private static SharePointAuditType ToAuditType(SharePointAuditTypes x)
        {
            SharePointAuditType type = 0;
            if ((x & SharePointAuditTypes.Errors) != 0)
                type |= SharePointAuditType.Errors;
            if ((x & SharePointAuditTypes.Security) != 0)
                type |= SharePointAuditType.Security;
            if ((x & SharePointAuditTypes.Content) != 0)
                type |= SharePointAuditType.Content;
            return type;
        }        

        /// <summary>
        /// Formats with the invariant culture so the message text does not vary with the thread
        /// culture; the value itself goes through the parameterless ToString.
        /// </summary>
        private static string ErrorMessage<TSource, TDest>(TSource x)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "Unable to cast object of type '{0}' (value='{1}'), to type '{2}'", x.GetType(), x.ToString(), typeof(TDest));
        }

        /// <summary>
        /// Copies Email and Enabled into a new Common.Core Recipient; the source object is not
        /// modified.
        /// </summary>
        public static Recipient CreateRecipient(Ellavan.Spa.Services.Interfaces.Recipient source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Recipient
            {
                Email = source.Email,
                Enabled = source.Enabled
            };
        }

        public static Ellavan.Spa.Services.Interfaces.Recipient CreateRecipient(Recipient source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Ellavan.Spa.Services.Interfaces.Recipient
            {
                Email = source.Email,
                Enabled = source.Enabled
            };
        }

        /// <summary>
        /// Only three flags are examined: UnknownType, CanceledAccessRules and DailyAuditingError,
        /// which becomes DailyAuditError on the service side. Each matching source bit is ORed onto
        /// a result that starts at UnknownType, and any other bits are dropped.
        /// </summary>
        public static Ellavan.Spa.Services.Interfaces.EmailReportType GetEmailReportType(Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType source)
        {
            var result = Ellavan.Spa.Services.Interfaces.EmailReportType.UnknownType;
            if ((source & Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.UnknownType) != 0)
            {
                result = Ellavan.Spa.Services.Interfaces.EmailReportType.UnknownType;
            }
            if ((source & Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.CanceledAccessRules) != 0)
            {
                result |= Ellavan.Spa.Services.Interfaces.EmailReportType.CanceledAccessRules;
            }
            if ((source & Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.DailyAuditingError) != 0)
            {
                result |= Ellavan.Spa.Services.Interfaces.EmailReportType.DailyAuditError;
            }

            return result;
        }

        /// <summary>
        /// Mirror of the method above, mapping DailyAuditError back to DailyAuditingError.
        /// </summary>
        public static Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType GetEmailReportType(Ellavan.Spa.Services.Interfaces.EmailReportType source)
        {
            var result = Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.UnknownType;
            if ((source & Ellavan.Spa.Services.Interfaces.EmailReportType.UnknownType) != 0)
            {
                result = Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.UnknownType;
            }
            if ((source & Ellavan.Spa.Services.Interfaces.EmailReportType.CanceledAccessRules) != 0)
            {
                result |= Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.CanceledAccessRules;
            }
            if ((source & Ellavan.Spa.Services.Interfaces.EmailReportType.DailyAuditError) != 0)
            {
                result |= Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType.DailyAuditingError;
            }

            return result;
        }

        /// <summary>
        /// Both arguments must be non-null. source.AuditConfiguration,
        /// source.RetentionConfiguration and source.DeployConfiguration are dereferenced without
        /// checks, so each must be non-null as well. Some properties are renamed on the way:
        /// Enabled becomes IsProviderEnabled and CollectWorkstation becomes
        /// ShowWorkstationInReports. The new object is stamped with the version returned by
        /// CommonConfiguration.GetCurrentVersion.
        /// </summary>
        public static CommonConfiguration GetCommonConfiguration(Configuration source, DeploymentData deploymentData)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (deploymentData == null) throw new ArgumentNullException(nameof(deploymentData));
            return new CommonConfiguration(CommonConfiguration.GetCurrentVersion())
            {
                AutomaticAuditConfiguration = source.AutomaticAuditConfiguration,
                IsProviderEnabled = source.Enabled,
                EventServicePort = source.EventServicePort,
                ShowWorkstationInReports = source.CollectWorkstation,
                CollectGroupMemberships = source.CollectGroupMemberships,
                EventsPerRequestCount = source.EventsPerRequestCount,
                AuditSecurityEvents = source.AuditSecurityEvents,
                AuditContentEvents = source.AuditContentEvents,
                AuditAllFarm = source.AuditAllFarm,
                AuditViewAllFarm = source.AuditViewAllFarm,
                CollectSnapshot = source.CollectSnapshot,
                CentralAdministrationUrl = source.CentralAdministrationUrl,
                ResolveMacAddress = source.ResolveMacAddress,
                MaxThreadsForSites = source.MaxThreadsForSites,
                SynchronizeTimePeriod = source.SynchronizeTimePeriod,
                ConfigurationTimePeriod = source.ConfigurationTimePeriod,
                DelayTimePeriod = source.DelayTimePeriod,
                DefaultSiteCollectionLogRetention = source.DefaultSiteCollectionLogRetention,
                UpdateAuditConfigPeriod = source.UpdateAuditConfigPeriod,
                SaveCachePeriod = source.SaveCachePeriod,
                SynchronizationTaskWaitTimeout = source.SynchronizationTaskWaitTimeout,
                AsyncSetAudit = source.AsyncSetAudit,
                AsyncSetAuditTimeout = source.AsyncSetAuditTimeout,
                DailyForceUpdate = source.DailyForceUpdate,
                ViewConfiguration = GetViewConfiguration(source.AuditConfiguration.ViewConfiguration),
                SharePointEventRetention = GetSharePointEventRetention(source.RetentionConfiguration.SharePointEvent),
                DeployConfiguration =
                {
                    TargetComputer = source.DeployConfiguration.TargetComputer,
                    DeploymentMethod = ToDeploymentMethod(source.DeployConfiguration.DeploymentMethod),
                    DeployTimeout = source.DeployConfiguration.DeployTimeout,
                    State = deploymentData.State,
                    LastDeployInfo = deploymentData.LastDeployInfo
                },
            };
        }

        /// <summary>
        /// CopyToTarget maps to Automatic and RdpSession to Manual. Every other value throws, so
        /// adding a member to either enum requires a new case here and in the overload below.
        /// </summary>
        private static DeploymentMethod ToDeploymentMethod(Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod x)
        {
            switch (x)
            {
                case Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod.CopyToTarget:
                    return DeploymentMethod.Automatic;
                case Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod.RdpSession:
                    return DeploymentMethod.Manual;
            }
            throw new InvalidCastException(EnumErrorMessage<Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod, DeploymentMethod>(x));
        }

        /// <summary>
        /// Inverse of the method above; C# picks the overload by the argument's static enum type.
        /// </summary>
        private static Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod ToDeploymentMethod(DeploymentMethod x)
        {
            switch (x)
            {
                case DeploymentMethod.Automatic:
                    return Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod.CopyToTarget;
                case DeploymentMethod.Manual:
                    return Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod.RdpSession;
            }
            throw new InvalidCastException(EnumErrorMessage<DeploymentMethod, Ellavan.Spa.Core.Configurations.Interfaces.DeploymentMethod>(x));
        }

        /// <summary>
        /// The constraints admit only value types that implement IFormattable, which enums do, so
        /// the value can be formatted with the invariant culture and cannot be null.
        /// </summary>
        private static string EnumErrorMessage<TSource, TDest>(TSource x)
        where TSource : struct, IComparable, IFormattable, IConvertible
        where TDest : struct, IComparable, IFormattable, IConvertible
        {
            return string.Format(CultureInfo.InvariantCulture,
                "Unable to cast object of type '{0}' (value='{1}'), to type '{2}'", x.GetType(), x.ToString(CultureInfo.InvariantCulture), typeof(TDest));
        }

        /// <summary>
        /// Delegates to SetDeployConfiguration, so the field mapping exists in one place only and
        /// both entry points stay consistent.
        /// </summary>
        public static DeployConfiguration GetDeployConfiguration(Ellavan.Spa.Services.Interfaces.DeployConfiguration source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            var result = new DeployConfiguration();
            SetDeployConfiguration(source, result);
            return result;
        }

        /// <summary>
        /// Copies Enabled and AuditChildWebSites into a new Core ViewAuditConfiguration.
        /// </summary>
        public static ViewAuditConfiguration GetViewConfiguration(Ellavan.Spa.Services.Interfaces.ViewAuditConfiguration source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new ViewAuditConfiguration
            {
                Enabled = source.Enabled,
                AuditChildWebSites = source.AuditChildWebSites
            };
        }

        /// <summary>
        /// Mirror of the method above, creating the service-side type.
        /// </summary>
        public static Ellavan.Spa.Services.Interfaces.ViewAuditConfiguration GetViewConfiguration(ViewAuditConfiguration source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Ellavan.Spa.Services.Interfaces.ViewAuditConfiguration
            {
                Enabled = source.Enabled,
                AuditChildWebSites = source.AuditChildWebSites
            };
        }

        /// <summary>
        /// Copies the Enabled flag and the Period value unchanged into a new service-side retention
        /// object.
        /// </summary>
        private static SharePointEventRetention GetSharePointEventRetention(
            Ellavan.Spa.Core.Configurations.Interfaces.SharePointEventRetention source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            return new SharePointEventRetention
            {
                Enabled = source.Enabled,
                Period = source.Period
            };
        }

        /// <summary>
        /// Overwrites only TargetComputer, DeploymentMethod and DeployTimeout on an existing dest,
        /// and leaves its other members as they were. The deployment method is mapped before
        /// DeployTimeout is assigned, so an unmapped method throws with dest partly updated,
        /// because TargetComputer has already been written.
        /// </summary>
        public static void SetDeployConfiguration(Ellavan.Spa.Services.Interfaces.DeployConfiguration source, DeployConfiguration dest)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));
            dest.TargetComputer = source.TargetComputer;
            dest.DeploymentMethod = ToDeploymentMethod(source.DeploymentMethod);
            dest.DeployTimeout = source.DeployTimeout;
        }
    }
}
