/*
 * Lists installed products by reading subkeys of RegPathX64 and RegPathX32 under a LocalMachine
 * root supplied by subclasses. The combined list is cached until Refresh clears it. Find and
 * CheckIsInstalled scan that cache by display name, ignoring case. Failures on RegPathX32 or on
 * single subkeys are recorded with AddError while the search goes on. A failure on RegPathX64
 * raises ProductSearchException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using UAVR.Common.Errors;

namespace UAVR.Common.InstalledProductsSearcher
{
    public abstract partial class BaseInstalledProductSearcher : BaseErrorContainer, IInstalledProductSearcher
    {
        /// <summary>
        /// Null means not loaded yet; the InstalledProducts getter fills it on first read.
        /// </summary>
        private List<ProductInfo> _installedProducts;

        public bool CheckIsInstalled(string displayName)
        {
            return (Find(displayName) != null);
        }

        public ProductInfo Find(string displayName)
        {
            // The first match wins when several products share a display name; null is returned
            // when none match.
            ProductInfo result = null;
            foreach (var currentProduct in InstalledProducts)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(currentProduct.DisplayName, displayName) == 0)
                {
                    result = currentProduct;
                    break;
                }
            }
            return result;
        }

        public void Refresh()
        {
            // Only drops the cache; the registry is read again on the next access.
            _installedProducts = null;
        }

        public IEnumerable<ProductInfo> InstalledProducts
        {
            get
            {
                if (_installedProducts == null)
                {
                    List<ProductInfo> result = new List<ProductInfo>();
                    try
                    {
                        // AddRange runs the lazy iterator right here, so registry exceptions
                        // surface inside this try.
                        result.AddRange(GetInstalledProductsFromPath(RegPathX64));
                        // Nested try: a failure on RegPathX32 only adds an error, and the products
                        // already read from RegPathX64 are kept.
                        try
                        {
                            result.AddRange(GetInstalledProductsFromPath(RegPathX32));
                        }
                        catch
                        {
                            AddError(string.Format(Messages.Error_CantReadX32Apps,RegPathX32));
                        }
                        _installedProducts = result;
                    }
                    catch (Exception e)
                    {
                        // An empty list is cached before throwing, so later reads return no
                        // products without retrying until Refresh is called.
                        _installedProducts = new List<ProductInfo>();
                        throw new ProductSearchException(Messages.Error_CantReadInstalledProductList , e);
                    }
                }
                return _installedProducts;
            }
        }

        private IEnumerable<ProductInfo> GetInstalledProductsFromPath(string regPath)
        {
            // Both keys are disposed when the iteration ends. If regPath does not exist,
            // OpenSubKey returns null and GetSubKeyNames then throws, which the caller reports.
            using (var localMachine = GetLocalMachineRootKey())
            using (var registryKey = localMachine.OpenSubKey(regPath))
            {
                var subkeyNames = registryKey.GetSubKeyNames();
                foreach (var subkeyName in subkeyNames)
                {
                    var displayName = string.Empty;
                    var version = string.Empty;
                    try
                    {
                        using (var subkey = registryKey.OpenSubKey(subkeyName))
                        {
                            // A value that is not a string makes the cast throw, which is caught
                            // and logged below; a missing value gives null.
                            displayName = (string)subkey.GetValue(RegValueDisplayName);
                            version = (string)subkey.GetValue(RegValueVersionName);
                        }
                    }
                    catch (Exception e)
                    {
                        AddError(string.Format(Messages.Error_CantReadRegistryKey, subkeyName) , e);
                    }

                    // Subkeys without a display name, including unreadable ones, are skipped; the
                    // subkey name becomes the ProductCode.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        continue;
                    }
                    yield return new ProductInfo(displayName, subkeyName , version);
                }
            }
        }

        protected abstract RegistryKey GetLocalMachineRootKey();
    }
}
