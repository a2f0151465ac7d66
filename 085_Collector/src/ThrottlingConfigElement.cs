using System.Configuration;

/// <summary>
/// Auxiliary class for managing storage settings section of the Collector application configuration file.
/// </summary>
internal sealed class ThrottlingConfigElement : ConfigurationElement
{
    // System.Configuration makes the element with this constructor when the section is read.
    public ThrottlingConfigElement()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ThrottlingConfigElement"/> class.
    /// </summary>
    /// <param name="throttlingInterval">Throttling interval.</param>
    public ThrottlingConfigElement(int throttlingInterval)
    {
        // The value is stored in the base element's property bag, so it is read back through the
        // indexer like any value loaded from the configuration file.
        this.ThrottlingInterval = throttlingInterval;
    }

    /// <summary>
    /// Gets or sets the value indicating buffer throttling interval.
    /// </summary>
    [ConfigurationProperty(@"throttlingInterval", IsRequired = false, DefaultValue = 0)]
    public int ThrottlingInterval
    {
        get
        {
            // The cast is valid because ConfigurationProperty stores this property as an int,
            // matching the declared default of 0.
            var result = (int)this[@"throttlingInterval"];
            return result;
        }

        set
        {
            this[@"throttlingInterval"] = value;
        }
    }

    /// <summary>
    /// Returns string representation of the section.
    /// </summary>
    /// <returns>
    /// A string representing the value of this section.
    /// </returns>
    public override string ToString()
    {
        var res = string.Format(@"ThrottlingInterval = {0}", this.ThrottlingInterval);

        return res;
    }
}
