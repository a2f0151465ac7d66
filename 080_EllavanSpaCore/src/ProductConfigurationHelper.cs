/*
 * Resolves this product's installation path, configuration paths and registry key by delegating to
 * the shared Common.Core helper of the same name. Each call supplies either this product's
 * registry key or the ProductInfo singleton.
 */
using Ellavan.Spa.Common.Core;
using System.IO;

namespace Ellavan.Spa.Core
{
    public static class ProductConfigurationHelper
    {
        /// <summary>
        /// Computed once at type initialization by joining the shared root key with "Spa" through
        /// Path.Combine, which inserts the platform directory separator.
        /// </summary>
        private static readonly string legacyProductRegKey =
          Path.Combine(Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetProductRootRegistryKey(), GetLegacyProductName());

        public static string GetProductInstallationPath()
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetProductInstallationPath(GetProductRegistryKey());
        }

        public static string GetManagedObjectsConfigurationPath()
        {
            var g = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath(ProductInfo.Get());
            return g;
        }

        public static string GetHostConfigurationFileName(IProductInfo productInfo)
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetHostConfigurationFileName(productInfo);
        }

        public static string GetProductRegistryKey()
        {
            return legacyProductRegKey;
        }

        public static string GetLegacyProductName() =>
        "Spa";
    }
}
