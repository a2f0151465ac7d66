using System;
using System.Configuration;

/// <summary>
/// Bottleneck configuration definitions
/// </summary>
internal sealed class ThrottlingElement : ConfigurationElement
{
    // System.Configuration makes the element with this constructor when the section is read.
    public ThrottlingElement()
    {
    }

    public ThrottlingElement(int throttlingInterval)
    {
        ThrottlingInterval = throttlingInterval;
    }

    /// <summary>
    /// Zero is the default when the attribute is omitted.
    /// </summary>
    [ConfigurationProperty("throttlingInterval", DefaultValue = (int)0, IsRequired = false)]
    public int ThrottlingInterval
    {
        get => (int)base["throttlingInterval"];
        set => base["throttlingInterval"] = value;
    }

    public override string ToString()
    {
        return String.Format("ThrottlingInterval:{0}", ThrottlingInterval);
    }
}
