/*
 * Supplies fallback settings for LTS sessions, zero sessions and database limits. All three are
 * built once in the static constructor. Each property then returns that same shared object on
 * every read, exposed only through its interface.
 */
using System;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public static class DefaultValues
    {
        private static readonly ILtsSessionSettings ltsSessionSettings;

        private static readonly IZeroSessionSettings zeroSessionSettings;

        private static readonly IDatabaseLimitsSettings databaseLimitsSettings;

        /// <summary>
        /// The runtime runs this constructor once, before the first property read, so all three
        /// fields are set before any getter can return them.
        /// </summary>
        static DefaultValues()
        {
            ltsSessionSettings = new LtsSessionSettings
                                 {
                                     CreationPeriod = TimeSpan.FromHours(24)
                                 };

            zeroSessionSettings = new ZeroSessionSettings
                                  {
                                      UploadLimit = 10,
                                      UploadQuorum = 25,
                                      MaxDatabaseId = 1024 * 1024 * 1024 - 1,
                                      ServerLifetime = TimeSpan.FromHours(72),
                                      UploadDurationQuorum = TimeSpan.FromMinutes(15),
                                      InitialUploadDurationQuorum = TimeSpan.FromMinutes(1)
                                  };

            databaseLimitsSettings = new DatabaseLimitsSettings
                                     {
                                         ConfObjectsBulkCount = 5000,
                                         ConfSecurityBulkCount = 50000,
                                         CommandTimeoutSeconds = 60 * 60 * 24,
                                         ConfObjectsMaxBulkSize = 100 * 1024 * 1024,
                                         ConfSecurityAclBulkCount = 5000,
                                         OptimizationPeriodSeconds = 60 * 60 * 24,
                                         ConfSecurityAclMaxBulkSize = 100 * 1024 * 1024
                                     };
        }

        public static ILtsSessionSettings LtsSessionSettings => ltsSessionSettings;

        public static IZeroSessionSettings ZeroSessionSettings => zeroSessionSettings;

        public static IDatabaseLimitsSettings DatabaseLimitsSettings => databaseLimitsSettings;
    }
}
