/*
 * Defines the configuration collection whose repeated "apiInfo" entries each become a
 * VersionElement. Elements are keyed by their major and minor numbers, formatted through a
 * resource mask, and are read by position through the integer indexer.
 */
using System.Configuration;
using Ellavan.Vma.Common;
using Ellavan.Vma.Host.Properties;

[ConfigurationCollection(typeof(VersionElement), AddItemName = "apiInfo")]
public sealed class ApiInfoElementCollection : ConfigurationElementCollection
{
    protected override ConfigurationElement CreateNewElement()
    {
        return new VersionElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
        return string.Format(Resources.VmaMajorMinorMask, ((VersionElement)element).MajorNumber,
                             ((VersionElement)element).MinorNumber);
    }

    public VersionElement this[int index]
    {
        get
        {
            return (VersionElement)BaseGet(index);
        }
    }
}
