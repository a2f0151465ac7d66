/*
 * Holds one shared, read-only Guid, ServiceDataCollectionCookie, which is fixed when the type
 * initializes.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class DataCollectionStatusConsts
    {
        public static readonly Guid ServiceDataCollectionCookie = Guid.Empty;
    }
}
