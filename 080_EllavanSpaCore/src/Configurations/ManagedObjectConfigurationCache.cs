/*
 * Keeps a local copy of the audit configuration on top of the proxy. The first read pulls it from
 * the wrapped source through the base getter, and later reads return the stored copy. Writes
 * replace the copy and increment a limit counter built from the constructor's flush limit. After
 * each write, and on an explicit flush, the counter decides whether the flush path runs. Every
 * other member passes through the proxy unchanged.
 */
using Common.Logging;
using Ellavan.Spa.Common.Counter;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public sealed class ManagedObjectConfigurationCache : ManagedObjectConfigurationProxy
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Counts audit writes; its HasCount and IsLimitExceeded values gate both flush triggers in
        /// this class.
        /// </summary>
        private readonly ICounterWithLimit _setAuditConfigurationCounter;
        /// <summary>
        /// A separate flag is used, not a null test on the value, so a null configuration read from
        /// the source still counts as loaded and is not fetched again.
        /// </summary>
        private bool _auditConfigurationLoaded;
        private AuditConfiguration _auditConfiguration;
        
        public ManagedObjectConfigurationCache(IManagedObjectConfiguration source, int setAuditConfigurationFlushLimit) : base(source)
        {
            _setAuditConfigurationCounter = Factory.GetCounterWithLimit(setAuditConfigurationFlushLimit);
        }

        protected override AuditConfiguration GetAuditConfiguration()
        {
            return LoadAuditConfigurationLocal();
        }

        protected override void SetAuditConfiguration(AuditConfiguration value)
        {
            SaveAuditConfigurationLocal(value);
            // The write is counted before the check below, so the value just stored already counts
            // toward the limit.
            TrackSetting();
            FlushOnLocalCounter();
        }

        protected override void FlushAuditConfigurationCore()
        {
            if (HasAnyChanges())
            {
                FlushAuditConfiguration();
            }
        }

        private AuditConfiguration LoadAuditConfigurationLocal()
        {
            if (!_auditConfigurationLoaded)
            {
                // Only this first read reaches the source; the base getter forwards to the wrapped
                // configuration's AuditConfiguration.
                _auditConfiguration = base.GetAuditConfiguration();
                _auditConfigurationLoaded = true;
            }
            return _auditConfiguration;
        }

        private void SaveAuditConfigurationLocal(AuditConfiguration x)
        {
            _auditConfiguration = x;
        }
        
        private void FlushOnLocalCounter()
        {
            // Both must hold: at least one write has been counted and the counter reports its
            // limit exceeded; otherwise the value only stays local.
            if (HasAnyChanges() && IsLimitExceeded())
            {
                FlushAuditConfiguration();
            }
        }

        private void TrackSetting()
        {
            _setAuditConfigurationCounter.Increment();
        }

        private void ResetTrackedSetting()
        {
            _setAuditConfigurationCounter.Reset();
        }

        private bool HasAnyChanges()
        {
            return _setAuditConfigurationCounter.HasCount;
        }

        private bool IsLimitExceeded()
        {
            return _setAuditConfigurationCounter.IsLimitExceeded;
        }
    }
}
