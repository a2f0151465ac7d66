/*
 * Stores statistics bookkeeping values as named string settings and points Entity Framework 6 at
 * the SQLite provider. StatisticsSettingsStore caches the context's StatisticsSettings in a
 * dictionary filled on first read, and maps two dates and a Guid onto named settings. A setting
 * missing at read time is created with a default and returned. SqliteDependencyResolver answers EF
 * dependency lookups with the SQLite invariant name, the SQLite EF6 factory and a provider-factory
 * resolver, and passes any other type on to the factory.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.SQLite.EF6;
using Ellavan.ALE.UsageStatistics;
using Ellavan.ALE.UsageStatistics.Entities;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.AuditCore.UsageStatisticsSender;
using Ellavan.AuditCore.ComponentsLib;

#region Settings

internal sealed class StatisticsSettingsStore : ITimestampedRecord
{
    private readonly IStatisticsSettingsContext _origin;
    private readonly IEnvironment _environment;

    /// <summary>
    /// Cache keyed by setting name. It holds the same property objects as the context, so setting
    /// Value here changes the context's entity.
    /// </summary>
    private readonly Dictionary<string, StatisticsSettingsProperty> _settings;

    public StatisticsSettingsStore(IStatisticsSettingsContext origin, IEnvironment environment)
    {
        _environment = environment;
        _origin = origin;
        _settings = new Dictionary<string, StatisticsSettingsProperty>();
    }

    /// <summary>
    /// Reads the last successful data-sending date. If it is absent, the current time is stored and
    /// returned. DateTime text uses the current culture, so reading and writing must share a
    /// culture.
    /// </summary>
    public DateTime GetCreatedAt()
    {
        return DateTime.Parse(GetSetting(SettingDescription.StatisticsDataSendingLastSuccessDate, _environment.NowDateTime.ToString()));
    }

    public void SetCreatedAt(DateTime value)
    {
        SetSetting(SettingDescription.StatisticsDataSendingLastSuccessDate, value.ToString());
    }

    /// <summary>
    /// Reads the last successful collection date, with the same fallback to now.
    /// </summary>
    public DateTime GetUpdatedAt()
    {
        return DateTime.Parse(GetSetting(SettingDescription.StatisticsCollectionLastSuccessDate, _environment.NowDateTime.ToString()));
    }

    public void SetUpdatedAt(DateTime value)
    {
        SetSetting(SettingDescription.StatisticsCollectionLastSuccessDate, value.ToString());
    }

    /// <summary>
    /// A missing id is stored as Guid.Empty and returned as such.
    /// </summary>
    public Guid GetTrackingId()
    {
        return Guid.Parse(GetSetting(SettingDescription.UniqueOrganizationalId, Guid.Empty.ToString()));
    }

    public void SetTrackingId(Guid value)
    {
        SetSetting(SettingDescription.UniqueOrganizationalId, value.ToString());
    }

    private string GetSetting(string name, string defaultValue)
    {
        using (_origin.BeginSettingsSession(false))
        {
            // Loads only while the cache is empty. Duplicate names in the context make
            // Dictionary.Add throw.
            if (_settings.Count == 0)
            {
                foreach (StatisticsSettingsProperty property in _origin.StatisticsSettings)
                {
                    _settings.Add(property.Name, property);
                }
            }

            // The default is written through SetSetting, to both the cache and the context, so
            // later reads return the stored text.
            if (!_settings.ContainsKey(name))
            {
                SetSetting(name, defaultValue);
                return defaultValue;
            }

            return _settings[name].Value;
        }
    }

    /// <summary>
    /// Looks only at the cache, which is filled by GetSetting.
    /// </summary>
    private void SetSetting(string name, string value)
    {
        using (_origin.BeginSettingsSession(true))
        {
            if (_settings.ContainsKey(name))
            {
                // Existing entries are updated in place on the shared entity.
                _settings[name].Value = value;
            }
            else
            {
                StatisticsSettingsProperty property = new StatisticsSettingsProperty
                {
                    Name = name,
                    Value = value
                };

                _settings.Add(name, property);
                // New properties go into both the cache and the context collection so they are
                // persisted.
                _origin.StatisticsSettings.Add(property);
            }
        }
    }

}

#endregion

/// <summary>
/// Single shared instance behind a private constructor. Name returns the SQLite EF6 invariant name.
/// </summary>
internal sealed class SqliteInvariantName : IProviderInvariantName
{
    public readonly string InvariantName = "System.Data.SQLite.EF6";

    #region Singleton
    private SqliteInvariantName() { }
    public static readonly SqliteInvariantName Instance = new SqliteInvariantName();
    #endregion

    public string Name
    {
        get { return InvariantName; }
    }
}

internal sealed class SqliteDependencyResolver : IDbDependencyResolver
{
    public object GetService(Type type, object key)
    {
        // The provider invariant name is the SQLite one.
        if (type == typeof(IProviderInvariantName))
            return SqliteInvariantName.Instance;

        // The provider factory is the SQLite EF6 one.
        if (type == typeof(DbProviderFactory))
            return SQLiteProviderFactory.Instance;

        // Requests for a provider-factory resolver get the shared ProviderFactoryResolver
        // instance.
        if (type == typeof(IDbProviderFactoryResolver))
            return ProviderFactoryResolver.Instance;

        // Any other type is left to the SQLite factory's own GetService. The key is ignored in
        // every branch.
        return SQLiteProviderFactory.Instance.GetService(type);
    }

    /// <summary>
    /// Yields at most one service and none when GetService returns null. Lookup runs only when the
    /// sequence is enumerated.
    /// </summary>
    public IEnumerable<object> GetServices(Type type, object key)
    {
        var service = GetService(type, key);
        if (service != null)
        {
            yield return service;
        }
    }
}
