/*
 * Declares a configuration section whose optional apiInfos element is read as an
 * ApiInfoElementCollection.
 */
using System.Configuration;

namespace Ellavan.Vma.Host.Configurations
{
	public sealed class VmaHostConfigurationSection : ConfigurationSection
	{
		[ConfigurationProperty("apiInfos", IsRequired = false)]
		public ApiInfoElementCollection ApiInfos { get { return (ApiInfoElementCollection)this["apiInfos"]; } }
	}
}
