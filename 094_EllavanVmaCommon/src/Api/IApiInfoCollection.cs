namespace Ellavan.Vma.Common.Api
{
    /// <summary>
    /// The vCenter API versions a host may collect with, newest first, each with the folder of its
    /// assemblies. Written from its callers (the Vma host reads them from its configuration).
    /// </summary>
    public interface IApiInfoCollection
    {
        ApiInfo[] Infos { get; }
    }
}
