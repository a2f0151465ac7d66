/*
 * Contract for adding licenses and reading license and usage data per audited system, plus the
 * license counters.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface ILicensesService
    {
        void Add(LicenseInfo licenseInfo);
        bool TryRead(Guid auditedSystem, out LicenseInfo licenseInfo);

        /// <summary>
        /// The TryRead overloads differ by out type: a count, one usage record for the given scope
        /// items, or every record.
        /// </summary>
        bool TryRead(Guid auditedSystem, IEnumerable<Guid> scopeItems, out int licenseUsageCount);

        bool TryRead(Guid auditedSystem, IEnumerable<Guid> scopeItems, out LicenseUsageInfo licenseUsageInfo);

        bool TryRead(Guid auditedSystem, out IEnumerable<LicenseUsageInfo> licenseUsageInfo);

        void UpdateLicenseUsage(IEnumerable<Guid> managedObjects);

        IEnumerable<LicenseInfo> ReadLicenseCounterStore();
    }
}
