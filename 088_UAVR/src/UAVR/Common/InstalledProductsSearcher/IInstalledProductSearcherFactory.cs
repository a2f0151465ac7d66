/*
 * Creates a product searcher bound to the given machine name.
 */
#nullable disable
namespace UAVR.Common.InstalledProductsSearcher
{
    public interface IInstalledProductSearcherFactory
    {
        IInstalledProductSearcher MakeSearcher(string machineName);
    }
}
