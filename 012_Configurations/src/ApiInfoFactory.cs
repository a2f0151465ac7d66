/*
 * Returns the API information source as an IApiInfoCollection backed by ApiInfoProvider.
 */
using Ellavan.Vma.Common.Api;

public static class ApiInfoFactory
{
    public static IApiInfoCollection CreateApiInfoCollection()
    {
        return new ApiInfoProvider();
    }
}
