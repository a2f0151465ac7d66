/*
 * Fills in or clears the machine details on each audit event. When the common configuration says
 * workstations should show in reports and MAC resolution is enabled, the event's host address is
 * mapped to a MAC address through a shared cache, and the MAC provider is asked only on a cache
 * miss. When workstations are hidden, both address fields are cleared. StartBatchProcessing reads
 * both settings under the configuration lock and keeps them for the whole batch; Cancel and Finish
 * drop them, after which each event reads the settings again.
 */
using System;
using System.Globalization;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Audit
{
    internal sealed class HostAddressPreprocessor : IEventPreprocessor<Event>
    {
        private readonly IManagedObjectConfiguration _managedObject;
        private readonly IMacAddressProvider _macProvider;
        private readonly IDictionaryCache<string, string> _cache;

        private static readonly ILog ActualLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null means no batch is open, so every event reads the setting afresh under the
        /// configuration lock.
        /// </summary>
        private bool? _needResolve;
        private bool? _showWorkstationInReport;

        public HostAddressPreprocessor(IManagedObjectConfiguration managedObject, IMacAddressProvider macProvider,
            IDictionaryCache<string, string> cache)
        {
            _managedObject = managedObject;
            _macProvider = macProvider;
            _needResolve = null;
            _showWorkstationInReport = null;
            _cache = cache;
        }

        /// <summary>
        /// Returns true for every non-null event; the event is changed in place rather than
        /// replaced.
        /// </summary>
        public bool PreprocessEvent(Event target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (ShowWorkstationInReport())
            {
                if (NeedResolve())
                {
                    ResolveHostAddress(target);
                }
            }
            else
            {
                // With workstations hidden, the host address and any MAC already set are both
                // cleared, whatever the resolve setting says.
                target.UserHostAddress = null;
                target.MacAddress = null;
            }

            return true;
        }

        #region Implementation of ISupportBatchProcessing

        /// <summary>
        /// Prepares this for execution.
        /// </summary>
        public void StartBatchProcessing()
        {
            // These are two separate locked reads; the values they store are used by every event
            // until Cancel or Finish resets them to null.
            _needResolve = _managedObject.ExecuteWithLock(() => _managedObject.CommonConfiguration.ResolveMacAddress);
            _showWorkstationInReport =
                _managedObject.ExecuteWithLock(() => _managedObject.CommonConfiguration.ShowWorkstationInReports);
        }

        /// <summary>
        /// Restores objects to initial state.
        /// </summary>
        public void CancelBatchProcessing()
        {
            _needResolve = null;
            _showWorkstationInReport = null;
        }

        /// <summary>
        /// Restores objects to initial state.
        /// </summary>
        public void FinishBatchProcessing()
        {
            _needResolve = null;
            _showWorkstationInReport = null;
        }
        #endregion
        public void Dispose()
        {
        }

        #region Privates

        /// <summary>
        /// Uses the batch value when one is held, otherwise does a fresh locked read of
        /// ShowWorkstationInReports.
        /// </summary>
        private bool ShowWorkstationInReport()
        {
            if (_showWorkstationInReport.HasValue)
            {
                return _showWorkstationInReport.Value;
            }
            return GetShowWorkstationFromSetting();
        }

        private bool GetShowWorkstationFromSetting()
        {
            return _managedObject.ExecuteWithLock(() => _managedObject.CommonConfiguration.ShowWorkstationInReports);
        }

        private bool NeedResolve()
        {
            if (_needResolve.HasValue)
            {
                return _needResolve.Value;
            }
            return GetNeedResolveFromSetting();
        }

        private bool GetNeedResolveFromSetting()
        {
            return _managedObject.ExecuteWithLock(() => _managedObject.CommonConfiguration.ResolveMacAddress);
        }

        private void ResolveHostAddress(Event target)
        {
            // An event with no host address keeps whatever MacAddress it already carries.
            if (string.IsNullOrEmpty(target.UserHostAddress))
            {
                return;
            }
            string address;
            // The cache key is the host address exactly as given, so a second event from the same
            // address skips the provider call.
            if (!_cache.TryGetValue(target.UserHostAddress, out address))
            {
                address = _macProvider.Get(target.UserHostAddress);
                // A null result is not cached, so an unreachable host is asked for again, and
                // warned about again, on every event.
                if (address != null)
                {
                    _cache.AddOrUpdate(target.UserHostAddress, address);
                }
                else
                {
                    ActualLogger.WarnFormat(CultureInfo.InvariantCulture,
                        "Can't retrieve MAC address for {0}. Probably the specified host has already down.",
                        target.UserHostAddress);
                }
            }
            // After a failed lookup address is null, so this overwrites any earlier MacAddress
            // with null.
            target.MacAddress = address;
        }

        #endregion
    }
}
