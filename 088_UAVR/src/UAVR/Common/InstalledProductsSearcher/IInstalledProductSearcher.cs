/*
 * Lists installed products or looks one up by display name, with Refresh as a separate call and
 * failures reported through the inherited error members.
 */
#nullable disable
using System.Collections.Generic;
using UAVR.Common.Errors;

namespace UAVR.Common.InstalledProductsSearcher
{
    public interface IInstalledProductSearcher : IErrorContainer
    {
        IEnumerable<ProductInfo> InstalledProducts { get; }

        bool CheckIsInstalled(string displayName);

        ProductInfo Find(string displayName);

        void Refresh();
    }
}
