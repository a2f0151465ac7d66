/*
 * Builds a Configuration filled with default settings for a new central administration URL, and a
 * standalone ReportConfiguration with the same report defaults. Create sets the top-level values
 * in an object initializer. It then passes the nested deploy, report, audit and retention objects
 * to private helpers, which write defaults into them in place. The helpers never create those
 * nested objects, so they must already exist when the Configuration constructor returns. The
 * public static getters expose the boolean defaults that Create applies, so other code can read
 * them without building a Configuration.
 */
using System;
using System.Collections.Concurrent;

using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Core.Common.Configurations
{
    /// <summary>
    /// Contains methods for a <see cref="Configuration"/> factory.
    /// </summary>
    public class ConfigurationFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFactory"/> class.
        /// </summary>
        public ConfigurationFactory()
        {
        }

        /// <summary>
        /// Three hours, read through the hours argument of TimeSpan(hours, minutes, seconds);
        /// Create stores it as StartDailyTaskTime.
        /// </summary>
        private static readonly TimeSpan DefaultStartDailyTaskTime = new TimeSpan(3,
                                                                                  0,
                                                                                  0);

        /// <summary>
        /// Thirty minutes: hours 0, minutes 30, seconds 0.
        /// </summary>
        private static readonly TimeSpan DefaultSynchronizeTimePeriod = new TimeSpan(0,
                                                                                     30,
                                                                                     0);

        private static readonly TimeSpan DefaultConfigurationTimePeriod = new TimeSpan(0,
                                                                                       30,
                                                                                       0);

        /// <summary>
        /// One hour, because the first argument is hours, not days.
        /// </summary>
        private static readonly TimeSpan DefaultSynchronizationTaskWaitTimeout = new TimeSpan(1,
                                                                                              0,
                                                                                              0);

        /// <summary>
        /// One second: the third argument of the three-argument constructor is seconds.
        /// </summary>
        private static readonly TimeSpan DefaultDelayTimePeriod = new TimeSpan(0,
                                                                               0,
                                                                               1);

        /// <summary>
        /// The four-argument overload is (days, hours, minutes, seconds), so this is one day, not
        /// one hour.
        /// </summary>
        private static readonly TimeSpan DefaultRetentionPeriod = new TimeSpan(1,
                                                                               0,
                                                                               0,
                                                                               0);

        /// <summary>
        /// Ten minutes; SetDefaultDeployConfigurationValues assigns it to the deploy timeout.
        /// </summary>
        private static readonly TimeSpan DefaultDeployTimeout = new TimeSpan(0,
                                                                             10,
                                                                             0);

        /// <summary>
        /// Three minutes, not three hours: compare DefaultStartDailyTaskTime, whose 3 sits in the
        /// hours slot.
        /// </summary>
        private static readonly TimeSpan DefaultReportDeliveryTime = new TimeSpan(0,
                                                                                  3,
                                                                                  0);

        /// <summary>
        /// One hour; it becomes the report Period.
        /// </summary>
        private static readonly TimeSpan DefaultReportPeriod = new TimeSpan(1,
                                                                            0,
                                                                            0);

        /// <summary>
        /// Creates a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        /// <param name="centralAdministrationUrl">The central administration URL.</param>
        /// <returns>A new instance of the <see cref="Configuration"/> class.</returns>
        public Configuration Create(string centralAdministrationUrl)
        {
            // The constructor takes only the URL, and every other default is assigned after
            // construction.
            Configuration result;

            // Initializer assignments run after the constructor, so any value the constructor
            // gives these properties is overwritten here. Some values come from the static getters
            // and others are literals; changing a getter changes Create as well.
            result = new Configuration(centralAdministrationUrl)
            {
                AutomaticAuditConfiguration = GetDefaultAutomaticAuditConfiguration(),
                Enabled = true,
                EventServicePort = 5010,
                CollectGroupMemberships = GetDefaultCollectGroupMemberships(),
                CollectWorkstation = GetDefaultCollectWorkstation(),
                EventsPerRequestCount = 256,
                SynchronizeTimePeriod = DefaultSynchronizeTimePeriod,
                ConfigurationTimePeriod = DefaultConfigurationTimePeriod,
                DelayTimePeriod = DefaultDelayTimePeriod,
                AuditContentEvents = GetDefaultCollectContentEvent(),
                AuditSecurityEvents = GetDefaultCollectSecurityEvent(),
                CollectSnapshot = true,
                DefaultSiteCollectionLogRetention = 7,
                AuditAllFarm = GetDefaultAuditAllFarm(),
                AuditViewAllFarm = false,
                SynchronizationTaskWaitTimeout = DefaultSynchronizationTaskWaitTimeout,
                AsyncSetAudit = false,
                AsyncSetAuditTimeout = 3600000,
                DailyForceUpdate = true,
                ResolveMacAddress = false,
                MaxThreadsForSites = 15,
                StartDailyTaskTime = DefaultStartDailyTaskTime
            };

            // The nested objects are reached through properties of the finished result, so these
            // calls need the constructor to have created them. Each call sets only the fields its
            // helper names and leaves every other field as the constructor left it.
            this.SetDefaultDeployConfigurationValues(result.DeployConfiguration);
            // CreateReportConfiguration uses the same helper, so a standalone report configuration
            // and the one inside a new Configuration get the same delivery time and period.
            this.SetDefaultReportConfigurationValues(result.ReportConfiguration);
            this.SetDefaultAuditConfigurationValues(result.AuditConfiguration);
            this.SetDefaultRetentionConfigurationValues(result.RetentionConfiguration);

            return result;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ReportConfiguration"/> class.
        /// </summary>
        /// <returns>A new instance of the <see cref="ReportConfiguration"/> class.</returns>
        public ReportConfiguration CreateReportConfiguration()
        {
            // Builds a ReportConfiguration outside any Configuration, using the same defaults that
            // Create applies to the nested one.
            ReportConfiguration result;

            result = new ReportConfiguration();
            // Without this call the new object keeps whatever its own constructor sets, not the
            // factory defaults.
            this.SetDefaultReportConfigurationValues(result);

            return result;
        }

        /// <summary>
        /// Gets the automatic audit configuration setting.
        /// </summary>
        /// <returns>The automatic audit configuration setting.</returns>
        public static bool GetDefaultAutomaticAuditConfiguration()
        {
            return true;
        }

        /// <summary>
        /// Gets the collect group memberships setting.
        /// </summary>
        /// <returns>The collect group memberships setting.</returns>
        public static bool GetDefaultCollectGroupMemberships()
        {
            return true;
        }

        /// <summary>
        /// Gets the collect workstation setting.
        /// </summary>
        /// <returns>The collect workstation setting.</returns>
        public static bool GetDefaultCollectWorkstation()
        {
            return true;
        }

        /// <summary>
        /// Gets the security event collection state.
        /// </summary>
        /// <returns>The security event collection state.</returns>
        public static bool GetDefaultCollectSecurityEvent()
        {
            return true;
        }

        /// <summary>
        /// Gets the content event collection state.
        /// </summary>
        /// <returns>The content event collection state.</returns>
        public static bool GetDefaultCollectContentEvent()
        {
            // This is the only one of the six boolean getters that returns false, so content
            // events are not audited by default, while security events are.
            return false;
        }

        /// <summary>
        /// Gets the audit all farm setting.
        /// </summary>
        /// <returns>The audit all farm setting.</returns>
        public static bool GetDefaultAuditAllFarm()
        {
            return true;
        }

        /// <summary>
        /// Sets farm deployment with a ten-minute timeout; it writes into the existing object
        /// rather than replacing it.
        /// </summary>
        private void SetDefaultDeployConfigurationValues(DeployConfiguration target)
        {
            target.DeploymentMethod = DeploymentMethod.Farm;
            target.DeployTimeout = DefaultDeployTimeout;
        }

        private void SetDefaultReportConfigurationValues(ReportConfiguration target)
        {
            // A delivery time of three minutes and a period of one hour, taken from the static
            // fields above.
            target.DeliveryTime = DefaultReportDeliveryTime;
            target.Period = DefaultReportPeriod;
        }

        /// <summary>
        /// Retention defaults cover only the SharePointEvent sub-object. Any other members of
        /// RetentionConfiguration keep their constructor values.
        /// </summary>
        private void SetDefaultRetentionConfigurationValues(RetentionConfiguration target)
        {
            this.SetDefaultSharePointEventRetentionConfigurationValues(target.SharePointEvent);
        }

        private void SetDefaultSharePointEventRetentionConfigurationValues(SharePointEventRetention target)
        {
            // SharePoint event retention is on by default, with a one-day period taken from
            // DefaultRetentionPeriod.
            target.Enabled = true;
            target.Period = DefaultRetentionPeriod;
        }

        /// <summary>
        /// Audit defaults touch only the view sub-configuration. Other members of
        /// AuditConfiguration are not changed.
        /// </summary>
        private void SetDefaultAuditConfigurationValues(AuditConfiguration target)
        {
            this.SetDefaultViewAuditConfigurationValues(target.ViewConfiguration);
        }

        /// <summary>
        /// View auditing is off by default, both for the web itself and for its child web sites.
        /// </summary>
        private void SetDefaultViewAuditConfigurationValues(ViewAuditConfiguration target)
        {
            target.Enabled = false;
            target.AuditChildWebSites = false;
        }
    }
}
