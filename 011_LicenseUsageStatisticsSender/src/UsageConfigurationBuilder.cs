/*
 * Turns the collected license records, active applications and custom identifier into an XML
 * string. It fills an MSPLicenseUsageConfiguration and serializes it. Each LicenseRecord is mapped
 * field by field to a LicenseUsageInformation item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EllaVan.CommonHelper;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender;

using MsaLicenseUsage = EllaVan.ChangeReporterConfigurator.LicenseUsageInfo;
using MsaLicenseInfo = EllaVan.ChangeReporterConfigurator.LicenseInfo;

internal static class UsageConfigurationBuilder
{
    #region Public Methods and Operators

    public static string BuildConfiguration(string customInstanceIdentificator, IEnumerable<LicenseRecord> licensePacks, IEnumerable<AuditedSystemApplication> activeApplications)
    {
        InstallIdentityProvider installIdentityProvider = new InstallIdentityProvider();
        // The ToList calls enumerate the incoming sequences at this point, so any deferred queries
        // from the collector run during this call. The instance identifier and minimum version are
        // looked up again on each call.
        string xmlString = XmlSerializeController<MSPLicenseUsageConfiguration>.Save(new MSPLicenseUsageConfiguration
        {
            InstanceIdentificator = installIdentityProvider.GetInstanceIdentificator(),
            Version = ProductVersions.MinimumVersion.ToString(),
            CustomInstanceIdentificator = customInstanceIdentificator,
            ActiveApplications = activeApplications.ToList(),
            LicensesUsageInformation = licensePacks.Select(ToMsaLicenseUsageInformationItems).ToList()
        });
        return xmlString;
    }

    private static LicenseUsageInformation ToMsaLicenseUsageInformationItems(LicenseRecord licensePack)
    {
        var mspLicenseUsageInformation = new LicenseUsageInformation();

        Guid auditedSystemIdentificator = licensePack.GetKey();

        mspLicenseUsageInformation.AuditedSystemIdentificator = auditedSystemIdentificator.ToString();
        mspLicenseUsageInformation.LicenseType = licensePack.GetCategory();
        mspLicenseUsageInformation.LicenseName = licensePack.GetDescription();
        mspLicenseUsageInformation.LicenseCount = licensePack.GetQuantity();
        // The record's start-date slot holds the license expiration date and its end-date slot
        // holds the maintenance expiration date, because that is how the collector fills them, so
        // the output field names line up.
        mspLicenseUsageInformation.LicenseExpirationDate = licensePack.GetStartDate().ToString(DateTimeFormatConfig.XmlDateString);
        mspLicenseUsageInformation.MaintenanceExpirationDate = licensePack.GetEndDate().ToString(DateTimeFormatConfig.XmlDateString);
        // Capacity carries the counter's license count and UsedCount carries its excluded count.
        // For records built without a usage counter, the collector never sets these two.
        mspLicenseUsageInformation.UsedLicenses = licensePack.GetCapacity();
        mspLicenseUsageInformation.ServiceAccountCount = licensePack.GetUsedCount();

        DateTime statisticDate = licensePack.GetLastSeen();

        mspLicenseUsageInformation.IssuedAt = statisticDate.ToString(DateTimeFormatConfig.XmlDateString);

        return mspLicenseUsageInformation;
    }
    #endregion
}
