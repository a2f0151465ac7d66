/*
 * Gathers license records, audited-system applications and a custom instance identifier through a
 * ChangeReporterConfigurator and exposes them through getters. Collect must run first, because it
 * creates the configurator that the Calculate and TryRead methods use; until then the getters
 * return null. Each license in the counter store becomes one record per whitelisted usage counter,
 * after counters with the same name are merged. When usage can't be read or no whitelist mapping
 * exists, the license becomes a single record with license fields only. The application list is
 * the distinct set of system identifiers across all configured containers.
 */
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using Ellavan.AuditCore;

using MSPHelper = Ellavan.PELVEVO.MSPHelper;

using Ellavan.PELVEVO.MSPHelper;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender;
using System;

internal sealed class UsageDataCollector
{
    #region Fields

    /// <summary>
    /// Null until InitIntegrationComponents runs; the Calculate and TryRead methods all read
    /// through it.
    /// </summary>
    private ChangeReporterConfigurator changeReporterConfigurator;

    /// <summary>
    /// Holds a deferred query, not a list; see CalculateLicensePacks.
    /// </summary>
    private IEnumerable<LicenseRecord> licensePacks;

    private IEnumerable<AuditedSystemApplication> activeAuditedSystemApplications;

    private string customInstanceIdentificator;

    private readonly MspAuditCoreConfigurationReader mspAuditCoreConfigurationReader = new MspAuditCoreConfigurationReader();

    #endregion

    #region Public Properties

    public IEnumerable<LicenseRecord> GetLicenseUsages()
    {
        return licensePacks;
    }

    private void SetLicensePacks(IEnumerable<LicenseRecord> value)
    {
        licensePacks = value;
    }

    public IEnumerable<AuditedSystemApplication> GetActiveApplications()
    {
        return activeAuditedSystemApplications;
    }

    private void SetActiveAuditedSystemApplications(IEnumerable<AuditedSystemApplication> value)
    {
        activeAuditedSystemApplications = value;
    }

    public string GetCustomInstanceId()
    {
        return customInstanceIdentificator;
    }

    private void SetCustomInstanceIdentificator(string value)
    {
        customInstanceIdentificator = value;
    }
    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// The order matters: the configurator must exist before the two Calculate methods use it.
    /// </summary>
    public void Collect()
    {
        InitIntegrationComponents();

        SetLicensePacks(CalculateLicensePacks());

        SetActiveAuditedSystemApplications(CalculateActiveAuditedSystemApplications());

        SetCustomInstanceIdentificator(ReadCustomInstanceIdentificator());
    }

    #endregion

    #region Methods

    private IEnumerable<AuditedSystemApplication> CalculateActiveAuditedSystemApplications()
    {
        // The set removes duplicates, so a system listed in several containers yields a single
        // application.
        HashSet<string> activeAuditedSystemIdentificatorsSet = new HashSet<string>();

        // Тут мы добавляем идентификаторы тех систем что есть в конфигурации, но при этом по ним может не было сканов. (Например если мы их просто исключили).
        activeAuditedSystemIdentificatorsSet.UnionWith(
            this.changeReporterConfigurator.GetContainerService()
            .Read()
            .SelectMany(container => container.AuditedSystems)
            .Select(systemInfo => systemInfo.Id.ToString()));

        // Read and UnionWith run immediately, so the set is fixed at this point; only this
        // projection is deferred.
        return activeAuditedSystemIdentificatorsSet.Select(
            systemIdentifier => new AuditedSystemApplication { Identificator = systemIdentifier });
    }

    private void InitIntegrationComponents()
    {
        // A construction failure is traced and rethrown, so Collect stops before any data is set.
        try
        {
            Trace.TraceInformation(TraceMessage.ChangeReporterConfiguratorCreating.EventDescriptionMessage);

            this.changeReporterConfigurator = new ChangeReporterConfigurator();

            Trace.TraceInformation(TraceMessage.ChangeReporterConfiguratorCreated.EventDescriptionMessage);
        }
        catch (Exception e)
        {
            Trace.TraceError("Fail to create the change reporter configurator component. Details: '{0}'", e.ToString());

            throw;
        }
    }

    private IEnumerable<LicenseRecord> CalculateLicensePacks()
    {
        // SelectMany and Where are deferred. ReadLicensePacks and its TryRead calls run only when
        // the result is enumerated, and again on each enumeration, not during Collect.
        return this.changeReporterConfigurator.GetLicensesService().ReadLicenseCounterStore().SelectMany(ReadLicensePacks)
            .Where(licensePack => licensePack != null);
    }

    private IEnumerable<LicenseRecord> ReadLicensePacks(LicenseInfo licenseInfo)
    {
        IEnumerable<LicenseUsageInfo> auditedSystemLicenseUsageInfo;

        // When no usage can be read for the system, one record is still emitted so that the
        // license itself is reported.
        if (TryReadLicenseUsageInfo(licenseInfo.AuditedSystem, out auditedSystemLicenseUsageInfo))
        {
            return LicenseInfoToLicensePack(licenseInfo, auditedSystemLicenseUsageInfo);
        }
        else
        {
            // По такой реализации структура отображается в статистики выключенной.
            return new[] { AttachLicenseUsageMetric(FillLicenseInformationFields(licenseInfo), null) };
        }
    }

    private IEnumerable<LicenseRecord> LicenseInfoToLicensePack(LicenseInfo licenseInfo, IEnumerable<LicenseUsageInfo> auditedSystemLicenseUsageInfos)
    {
        // Merging happens before the whitelist filter, so each counter name is checked only once.
        auditedSystemLicenseUsageInfos = UnionSameNamesLicenseCounters(licenseInfo.AuditedSystem, auditedSystemLicenseUsageInfos);

        // В случае если мап с мета-каунтерами не определен, отправляем просто инфу о настройке.
        if (LicenseCounterWhiteListService.IsMappingExist(licenseInfo.AuditedSystem))
        {
            // With a mapping, one record is returned per whitelisted counter. A license whose
            // counters are all filtered out therefore yields no records at all.
            return
                LicenseUsageInfosToLicensePacks(licenseInfo,
                    auditedSystemLicenseUsageInfos.Where(x => LicenseCounterWhiteListService.IsWhiteListContainLicenseCounter(x.AuditedSystem, x.CounterName)));
        }
        else
        {
            return new[] { AttachLicenseUsageMetric(FillLicenseInformationFields(licenseInfo), null) };
        }
    }

    private bool TryReadLicenseUsageInfo(Guid auditedSystem, out IEnumerable<LicenseUsageInfo> auditedSystemLicenseUsageInfo)
    {
        return this.changeReporterConfigurator.GetLicensesService().TryRead(auditedSystem, out auditedSystemLicenseUsageInfo);
    }

    /// <summary>
    /// Groups by counter name and sums both counts, tagging each result with the given system. For
    /// example, counter A with 3 licenses and 1 excluded plus counter A with 2 and 0 become one A
    /// with 5 and 1.
    /// </summary>
    private IEnumerable<LicenseUsageInfo> UnionSameNamesLicenseCounters(Guid auditedSystem, IEnumerable<LicenseUsageInfo> auditedSystemLicenseUsageInfo)
    {
        // На текущий момент, есть ситуации когда в базе накопились метрики с одинаковыми именами (AE-162) AW-23728
        // в таком случае мы можем вернуть данную проблему - объединением метрик с одинаковыми именами.
        return
            auditedSystemLicenseUsageInfo.GroupBy(obj => obj.CounterName)
                .Select(
                    usageInfos =>
                        new LicenseUsageInfo { AuditedSystem = auditedSystem, CounterName = usageInfos.Key, LicenseCount = usageInfos.Sum(obj => obj.LicenseCount), ExcludedCount = usageInfos.Sum(obj => obj.ExcludedCount) });
    }

    private IEnumerable<LicenseRecord> LicenseUsageInfosToLicensePacks(LicenseInfo licenseInfo, IEnumerable<LicenseUsageInfo> licenseUsageInfos)
    {
        return licenseUsageInfos
            .Select(licenseUsageInfo => AttachLicenseUsageMetric(FillLicenseInformationFields(licenseInfo), licenseUsageInfo));
    }

    private LicenseRecord FillLicenseInformationFields(LicenseInfo licenseInfo)
    {
        // A new record per call matters because AttachLicenseUsageMetric mutates it. Sharing one
        // record would leave every counter's record holding the last counter's values.
        LicenseRecord licensePack = new LicenseRecord();
        licensePack.SetKey(licenseInfo.AuditedSystem);
        licensePack.SetDescription(licenseInfo.CompanyName);
        licensePack.SetCategory(LicenseTypeToString(licenseInfo.Type));
        licensePack.SetQuantity(licenseInfo.LicenseCount);
        // The expiration date goes into the start-date slot, which the builder reads back as the
        // license expiration date.
        licensePack.SetStartDate(licenseInfo.ExpirationDate);
        licensePack.SetEndDate(licenseInfo.MaintenanceExpirationDate);
        licensePack.SetLastSeen(licenseInfo.IssuedAt);
        return licensePack;
    }

    private LicenseRecord AttachLicenseUsageMetric(LicenseRecord licensePack, LicenseUsageInfo licenseUsage)
    {
        // A null usage leaves the record with license fields only; this covers the no-usage and
        // no-mapping cases.
        if (licenseUsage == null)
        {
            return licensePack;
        }

        // Mutates and returns the same instance that was passed in.
        licensePack.SetCapacity(licenseUsage.LicenseCount);
        licensePack.SetUsedCount(licenseUsage.ExcludedCount);
        licensePack.SetLabel(licenseUsage.CounterName);
        return licensePack;
    }

    private static string LicenseTypeToString(LicenseInfo.LicenseType licenseType)
    {
        return LicenseTypeConvertor.ConvertTo(licenseType);
    }

    private string ReadCustomInstanceIdentificator()
    {
        return mspAuditCoreConfigurationReader.ReadCustomInstanceIdentificator();
    }
    #endregion
}
