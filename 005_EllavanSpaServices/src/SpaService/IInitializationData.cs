/*
 * Bundles, read-only, the dependencies a hosted item is initialized with: managed-object and
 * console configuration, the managed object, license manager, file writers for audit, security and
 * view events, a cache manager, health provider, audit archive factory, the host item key with its
 * configuration manager, and a delegate that returns a string.
 */
namespace Ellavan.Spa.Services.SpaService
{
   using Core.Audit;
   using Core.AuditArchive;
   using Core.Configurations;

   using Ellavan.Spa.Common.Core;
   using Ellavan.Spa.Common.Core.Configurations;
   using Ellavan.Spa.Common.Core.Health;
   using Ellavan.Spa.Common.Core.License;
   using Ellavan.Spa.Common.Data;
   using Ellavan.SharePoint.Audit.Services.Interfaces;

   using System;

   internal interface IInitializationData
   {
      IManagedObjectConfiguration ManagedObjectConfiguration { get; }

      IConsoleConfiguration ConsoleConfiguration { get; }

      ManagedObject ManagedObject { get; }

      ILicenseManager LicenseManager { get; }

      IFileDataSetWriter<Event> AuditEventWriter { get; }

	  IFileDataSetWriter<SecurityEvent> SecurityEventWriter { get; }

	  IFileDataSetWriter<ViewEvent> ViewEventWriter { get; }

	  CacheDataManager CacheDataManager { get; }

      IHealthDataProvider HealthProvider { get; }

      AuditArchiveDataFactory AuditArchiveDataFactory { get; }

      HostItemKey ItemKey { get; }

      HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; }

      Func<string> GetItemValueFunc { get; }
   }
}
