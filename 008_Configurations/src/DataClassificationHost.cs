/*
 * Owns the lifecycle of a single DcReceiver built from a loaded data classification configuration,
 * and exposes the source selector and omit lists that feed it. LoadConfiguration stores the first
 * configuration directly and stages later ones in _newConfiguration. GetReceiver compares the
 * staged configuration with the current one. It then rebuilds the receiver through the creation
 * policy, pushes changed settings into the running receiver, or returns the existing one. Two
 * locks are used: an internal monitor lock guarding the configuration fields, and a
 * caller-supplied lock guarding receiver start and stop. Stopping is asynchronous; a callback
 * marks the receiver as stopped while StopReceiver polls briefly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.DataClassification.Model;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;


/// <summary>
/// Data classification receiver manager.
/// </summary>
public sealed class DataClassificationHost : ISpSourceHolder, IOmitHolder, IDisposable
{
    /// <summary>
    /// Volatile so the polling loop in StopReceiver sees the false written by CallRemoveReceiver,
    /// which is invoked as a callback from StopAsync.
    /// </summary>
    private volatile bool _isInitialized;
    /// <summary>
    /// Set by the stop callback and cleared only when OnConfigurationChanged creates a new
    /// receiver. While it is true, GetReceiver returns null.
    /// </summary>
    private volatile bool _onStopCalled;
    private readonly IContextCreationPolicy<DcReceiver, IDataClassificationConfiguration> _policy;
    private readonly string _localApplicationDataPath;
    private readonly ILockPolicy _lockPolicy;
    private DcReceiver _receiver;
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();
    private IDataClassificationConfiguration _configuration;
    /// <summary>
    /// Staged configuration from the second and later LoadConfiguration calls. It is never cleared,
    /// so after adoption it and _configuration reference the same object, and comparisons find no
    /// difference until another load.
    /// </summary>
    private IDataClassificationConfiguration _newConfiguration;
    private SpDocumentOmit _omit;
    private SpSourceSelector _sourceSelector;
    private IContextProvider<string, IEnumerable<HostItemKey>> _userOrGroupProvider;
    private readonly string _userName;
    private readonly ILockPolicy _updateLockPolicy;

    /// <summary>
    /// Constructor of the data classification receiver manager.
    /// </summary>
    /// <param name="policy">The policy that will be used in <see cref="DcReceiver"/> lazy creation.</param>
    /// <param name="userName">User that is used in SharePoint connection.</param>
    /// <param name="localApplicationDataPath">Path that is passed to the ndc version validator.</param>
    /// <param name="rwLockPolicy">Lock policy.</param>
    public DataClassificationHost(IContextCreationPolicy<DcReceiver, IDataClassificationConfiguration> policy, string userName, string localApplicationDataPath, ILockPolicy rwLockPolicy)
    {
        // This external lock is the one GetConfigLock returns, and it serializes receiver creation
        // and stopping. The internal MonitorResourceLock created below guards only the
        // configuration fields.
        _updateLockPolicy = Throw.IfNullElseReturn(rwLockPolicy, nameof(rwLockPolicy));
        _localApplicationDataPath = Throw.IfNullElseReturn(localApplicationDataPath, nameof(localApplicationDataPath));
        // The user name must be non-empty because GetTenantId returns it unchanged.
        _userName = Throw.IfNullOrEmptyElseReturn(userName, nameof(userName));
        _policy = Throw.IfNullElseReturn(policy, nameof(policy));
        _lockPolicy = new MonitorResourceLock();
    }

    /// <inheritdoc />
    public IContextProvider<string, IEnumerable<HostItemKey>> GetSourceProvider()
    {
        return _userOrGroupProvider;
    }

    /// <summary>
    /// Replaces the provider returned by GetSourceProvider; it is called only when a receiver is
    /// about to be created.
    /// </summary>
    private void OnSourceSelector(IContextProvider<string, IEnumerable<HostItemKey>> value)
    {
        _userOrGroupProvider = value;
    }

    /// <inheritdoc />
    public string GetTenantId()
    {
        return _userName;
    }

    /// <inheritdoc />
    public ILockPolicy GetConfigLock()
    {
        return _updateLockPolicy;
    }

    /// <summary>
    /// Lazy creates <see cref="DcReceiver" /> and returns it or null.
    /// </summary>
    public DcReceiver GetReceiver(Action action)
    {
        // Everything below runs under the config lock, so rebuilds, settings updates and stops
        // cannot interleave.
        using (new AutoLock(GetConfigLock()))
        {
            if (_configuration == null)
            {
                // not initialized yet
                _log.Info($"{nameof(GetReceiver)} Empty configuration.");

                // Stopping here also clears _isInitialized and nulls _receiver, so IsRunning
                // reports false until a configuration is loaded.
                StopReceiver();
                _isInitialized = false;
                return null;
            }

            // This may adopt _newConfiguration as a side effect, even when it returns false, for
            // example on a Host-only change.
            var configurationChanged = IsConfigurationChanged();

            // A rebuild needs a callback. It happens when a significant field changed or when no
            // receiver exists yet. With a null action, only an in-place settings update is
            // possible.
            if (action != null && (configurationChanged || _receiver == null))
            {
                OnConfigurationChanged(action, configurationChanged);
            }
            else if (IsDcReceiverSettingsChanged())
            {
                // The internal lock keeps _configuration from being swapped by LoadConfiguration
                // while its settings are read.
                using (new AutoLock(_lockPolicy))
                {
                    _receiver.UpdateSettings(_configuration.DcReceiverConfiguration.Settings);

                    _log.Info($"{nameof(GetReceiver)} ndc receiver's configuration was successfully updated.");
                }
            }

            // The stop callback may already have fired, for example after a rebuild whose receiver
            // then stopped. In that case the caller gets null rather than a stopping receiver.
            if (_onStopCalled)
            {
                _log.Info($"{nameof(GetReceiver)} dcManger is in the stopping phase - return null");

                return null;
            }

            return _receiver;
        }
    }

    /// <summary>
    /// Loads configuration from the configuration nodes.
    /// </summary>
    public void LoadConfiguration(IACNode spConfiguration, IACNode generalConfiguration)
    {
        // The selector and omit objects are created once and the same instances are passed to
        // every reader call. Sources and omits added through this class therefore belong to the
        // objects each new configuration is built with.
        if (_sourceSelector == null)
        {
            _sourceSelector = new SpSourceSelector(new TenantInfoFactory());
        }

        if (_omit == null)
        {
            _omit = new SpDocumentOmit();
        }

        // The validator receives the local application data path supplied at construction.
        var ndcVersionValidator = new NdcVersionValidator(_localApplicationDataPath);

        // The configuration is read outside the lock, so only the assignment below is serialized.
        var dataClassificationConfiguration = SensitiveConfigurationReader.GetDataClassificationConfiguration(spConfiguration, generalConfiguration, _sourceSelector, _omit, ndcVersionValidator);

        using (new AutoLock(_lockPolicy))
        {
            // The first load becomes current immediately and is logged. Later loads are only
            // staged, and GetReceiver decides whether and how to apply them.
            if (_configuration == null)
            {
                _configuration = dataClassificationConfiguration;

                SensitiveConfigurationReader.LogConfiguration(dataClassificationConfiguration);
            }
            else
            {
                _newConfiguration = dataClassificationConfiguration;
            }
        }
    }

    /// <summary>
    /// Gets whether the manager could use <see cref="DcReceiver"/>.
    /// </summary>
    public bool IsRunning()
    {
        // Running requires a successfully created receiver that has not been stopped. After
        // CallRemoveReceiver fires, this is false even if no new configuration has been loaded.
        if (!_isInitialized)
        {
            return false;
        }

        return !_onStopCalled;
    }

    /// <summary>
    /// Gets current configuration of ndc receiver.
    /// </summary>
    public IDataClassificationConfiguration GetConfiguration()
    {
        IDataClassificationConfiguration configuration;

        // The read is taken under the internal lock so it cannot observe a configuration being
        // swapped by LoadConfiguration or the change checks.
        using (new AutoLock(_lockPolicy))
        {
            configuration = _configuration;
        }
        
        return configuration;
    }

    private void OnConfigurationChanged(Action action, bool configurationChanged)
    {
        // Both locks are held for the whole rebuild, so no settings update or configuration swap
        // can happen between stopping the old receiver and creating the new one.
        using (new AutoLock(_lockPolicy))
        {
            using (new AutoLock(GetConfigLock()))
            {
                // Any existing receiver is stopped first, so at most one receiver exists even when
                // the new configuration turns out to be disabled.
                StopReceiver();

                // Classification is treated as disabled unless it is enabled, enabled for search,
                // and has both a non-empty Host and a non-empty UserName.
                if (!_configuration.ClassifierConfiguration.Enabled || !_configuration.ClassifierConfiguration.EnabledForSearch || string.IsNullOrEmpty(_configuration.ClassifierConfiguration.Host) || string.IsNullOrEmpty(_configuration.ClassifierConfiguration.UserName))
                {
                    // Logging happens only when the configuration actually changed, so repeated
                    // GetReceiver calls against the same disabled configuration log nothing.
                    if (configurationChanged)
                    {
                        _log.Info($"{nameof(OnConfigurationChanged)} Data classification is disabled. Passed {nameof(_configuration.ClassifierConfiguration.Enabled)}:{_configuration.ClassifierConfiguration.Enabled} {nameof(_configuration.ClassifierConfiguration.EnabledForSearch)}:{_configuration.ClassifierConfiguration.EnabledForSearch} {nameof(_configuration.ClassifierConfiguration.Host)}:{_configuration.ClassifierConfiguration.Host} {nameof(_configuration.ClassifierConfiguration.UserName)}:{_configuration.ClassifierConfiguration.UserName}");
                    }

                    _isInitialized = false;

                    return;
                }

                // The cast yields null when the receiver configuration's selector is not a
                // provider of this type, and GetSourceProvider then returns null.
                OnSourceSelector(_configuration.DcReceiverConfiguration.SourceSelector as IContextProvider<string, IEnumerable<HostItemKey>>);

                _receiver = _policy.Create(_configuration);
                // The stop flag is reset even when creation fails below, so that only the null
                // receiver and _isInitialized mark the failure.
                _onStopCalled = false;

                if (_receiver == null)
                {
                    _isInitialized = false;

                    _log.Info($"{nameof(OnConfigurationChanged)} Data classification is enabled but some error occured. Check configuration.");

                    return;
                }

                _isInitialized = true;

                _log.Info($"{nameof(OnConfigurationChanged)}");

                // The callback runs only after a receiver was created successfully, and still
                // inside both locks.
                action();
            }
        }
    }

    private bool IsConfigurationChanged()
    {
        if (_newConfiguration == null)
        {
            return false;
        }

        using (new AutoLock(_lockPolicy))
        {
            // Only these fields force a rebuild. For example, if Enabled flips from false to true,
            // the new configuration is adopted and the method returns true, so GetReceiver
            // recreates the receiver.
            if (_configuration == null ||
                _newConfiguration.ClassifierConfiguration.Enabled != _configuration.ClassifierConfiguration.Enabled ||
                _newConfiguration.ClassifierConfiguration.EnabledForSearch != _configuration.ClassifierConfiguration.EnabledForSearch ||
                _newConfiguration.ClassifierConfiguration.UseRestApi != _configuration.ClassifierConfiguration.UseRestApi ||
                !_configuration.RestApiConfiguration.Equals(_newConfiguration.RestApiConfiguration))
            {
                var toLog = _newConfiguration;
                _configuration = _newConfiguration;

                SensitiveConfigurationReader.LogConfiguration(toLog);

                return true;
            }

            // Host and UserName changes are adopted and logged, but the method returns false. A
            // running receiver is therefore not rebuilt for them; a rebuild occurs only if no
            // receiver exists yet.
            if (_configuration.ClassifierConfiguration.Host != _newConfiguration.ClassifierConfiguration.Host ||
                _configuration.ClassifierConfiguration.UserName != _newConfiguration.ClassifierConfiguration.UserName)
            {
                SensitiveConfigurationReader.LogConfiguration(_newConfiguration);

                _configuration = _newConfiguration;
            }
        }

        return false;
    }

    private bool IsDcReceiverSettingsChanged()
    {
        if (_newConfiguration == null)
        {
            return false;
        }

        using (new AutoLock(_lockPolicy))
        {
            // Any difference in these receiver settings adopts the new configuration and returns
            // true, and GetReceiver then calls UpdateSettings instead of recreating the receiver.
            if (_configuration == null ||
                _configuration.DcReceiverConfiguration.Settings.ReConsumeInterval != _newConfiguration.DcReceiverConfiguration.Settings.ReConsumeInterval ||
                _configuration.DcReceiverConfiguration.Settings.EmptySourceReadInterval != _newConfiguration.DcReceiverConfiguration.Settings.EmptySourceReadInterval ||
                _configuration.DcReceiverConfiguration.Settings.OldDataDeleteInterval != _newConfiguration.DcReceiverConfiguration.Settings.OldDataDeleteInterval ||
                _configuration.DcReceiverConfiguration.Settings.OldDataRetention != _newConfiguration.DcReceiverConfiguration.Settings.OldDataRetention ||
                _configuration.DcReceiverConfiguration.Settings.SourceListUpdateInterval != _newConfiguration.DcReceiverConfiguration.Settings.SourceListUpdateInterval ||
                Math.Abs(_configuration.DcReceiverConfiguration.Settings.VacuumRatio - _newConfiguration.DcReceiverConfiguration.Settings.VacuumRatio) > _newConfiguration.DcReceiverConfiguration.Settings.VacuumRatio * double.Epsilon ||
                _configuration.DcReceiverConfiguration.Settings.DocumentReadPageSize != _newConfiguration.DcReceiverConfiguration.Settings.DocumentReadPageSize ||
                _configuration.DcReceiverConfiguration.Settings.DocumentRemoveBatchSize != _newConfiguration.DcReceiverConfiguration.Settings.DocumentRemoveBatchSize ||
                _configuration.DcReceiverConfiguration.Settings.DocumentSearchBatchSize != _newConfiguration.DcReceiverConfiguration.Settings.DocumentSearchBatchSize ||
                _configuration.DcReceiverConfiguration.Settings.DocumentStoreBatchSize != _newConfiguration.DcReceiverConfiguration.Settings.DocumentStoreBatchSize ||
                _configuration.DcReceiverConfiguration.Settings.DbExclusiveLock != _newConfiguration.DcReceiverConfiguration.Settings.DbExclusiveLock ||
                _configuration.DcReceiverConfiguration.Settings.ThrowBusyException != _newConfiguration.DcReceiverConfiguration.Settings.ThrowBusyException)
            {
                var toLog = _newConfiguration;
                _configuration = _newConfiguration;

                SensitiveConfigurationReader.LogConfiguration(toLog);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds a new scan source.
    /// </summary>
    /// <param name="value">Path.</param>
    /// <param name="parentKey">Right part for source container naming.</param>
    /// <returns>Returns bool value of adding operation result.</returns>
    public bool AddSource(string value, HostItemKey parentKey)
    {
        // Before the first LoadConfiguration there is no selector, so every source operation
        // returns false.
        if (_sourceSelector == null)
        {
            return false;
        }

        if (!_sourceSelector.AddSource(value, parentKey))
        {
            return false;
        }

        // The receiver, if any, is told to reset its sources only after the selector accepted the
        // change.
        _receiver?.ResetSources();

        return true;
    }

    /// <summary>
    /// Removes scan sources.
    /// </summary>
    public bool RemoveSource(HostItemKey parent)
    {
        // A missing selector and an unknown parent both produce the same false result and log
        // line.
        if (_sourceSelector == null || !_sourceSelector.RemoveSource(parent))
        {
            _log.Info(nameof(RemoveSource) + @" Source not exists. Source: " + parent.ItemValue);
            return false;
        }

        _receiver?.ResetSources();

        _log.Info(nameof(RemoveSource) + @" Sources removed. Source: " + parent.ItemValue);

        return true;
    }

    /// <summary>
    /// Updates patterns used for source scanning.
    /// </summary>
    public bool UpdateSourcePatterns(HashSet<string> value, HostItemKey parent)
    {
        if (_sourceSelector == null || !_sourceSelector.UpdateSourcePatterns(value, parent))
        {
            return false;
        }

        _receiver?.ResetSources();

        return true;
    }

    /// <summary>
    /// Updates omit patterns used for source scanning.
    /// </summary>
    public void UpdateOmits(HashSet<string> value, HostItemKey parentKey)
    {
        // Before the first LoadConfiguration there is no omit object, so this does nothing.
        _omit?.UpdateOmits(value, parentKey);
    }

    /// <summary>
    /// Removes omit patterns.
    /// </summary>
    public void RemoveOmits(HostItemKey parentKey)
    {
        _omit?.RemoveOmits(parentKey);
    }

    /// <summary>
    /// Stops the receiver.
    /// </summary>
    public void StopReceiver()
    {
        using (new AutoLock(GetConfigLock()))
        {
            if (_isInitialized)
            {
                // StopAsync is requested only for an initialized receiver. Its callback,
                // CallRemoveReceiver, disposes the receiver and clears _isInitialized.
                _receiver?.StopAsync(CallRemoveReceiver);
            }

            const int maxAttempts = 10;

            // This waits for the callback for at most 10 sleeps of 100 ms, about one second, and
            // exits early once _isInitialized turns false.
            for (int i = 0; _isInitialized && i < maxAttempts; i++)
            {
                Thread.Sleep(100);
            }

            // After the wait, the state is reset whether or not the callback has run.
            _isInitialized = false;
            _receiver = null;
        }
    }

    private void CallRemoveReceiver()
    {
        _receiver?.Dispose();
        // This makes GetReceiver return null and IsRunning false until OnConfigurationChanged
        // creates a new receiver.
        _onStopCalled = true;

        _isInitialized = false;

        _log.Info($"{nameof(CallRemoveReceiver)} dcManger was stopped.");
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposal only stops the receiver; the configuration, selector and omits stay in place.
        StopReceiver();
    }
}
