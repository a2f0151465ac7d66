/*
 * Turns the "vmaHost" configuration section's apiInfo entries into ApiInfo records, each pairing a
 * System.Version with a directory. The section is read again on every access to Infos, so each
 * call returns a new array in configuration order.
 */
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Host.Configurations;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

public sealed class ApiInfoProvider : IApiInfoCollection
{
    public ApiInfo[] Infos => GetInfoCollection();

    private static ApiInfo[] GetInfoCollection()
    {
        IList<ApiInfo> result = new List<ApiInfo>();

        // If the vmaHost section is absent, GetSection returns null, and reading ApiInfos below
        // then throws.
        var hostConfigurationSection = (VmaHostConfigurationSection)ConfigurationManager.GetSection("vmaHost");
        for (var i = 0; i < hostConfigurationSection.ApiInfos.Count; ++i)
        {
            var directory = hostConfigurationSection.ApiInfos[i].Directory;
            var major = hostConfigurationSection.ApiInfos[i].MajorNumber;
            var minor = hostConfigurationSection.ApiInfos[i].MinorNumber;
            result.Add(new ApiInfo
            {
                Version = new System.Version(major, minor),
                Directory = directory
            });
        }

        return result.ToArray();
    }
}
