/// <summary>
/// Event arguments that carry one ThrottleSnapshot, and a configuration element with an optional
/// integer throttlingInterval attribute that defaults to 0.
/// </summary>
public sealed class ThrottleEventArgs : System.EventArgs
{
    private readonly ThrottleSnapshot _value;

    public ThrottleEventArgs(ThrottleSnapshot value)
    {
        _value = value;
    }

    public ThrottleSnapshot GetSnapshot()
    {
        return _value;
    }
}

public sealed class ThrottlingConfigElement : System.Configuration.ConfigurationElement
{
    /// <summary>
    /// Stores the given interval in the element's property bag, which replaces the attribute's
    /// default of 0.
    /// </summary>
    public ThrottlingConfigElement(int throttlingInterval)
    {
        ThrottlingInterval = throttlingInterval;
    }

    #region Settings members

    [System.Configuration.ConfigurationProperty(@"throttlingInterval", IsRequired = false, DefaultValue = 0)]
    public int ThrottlingInterval
    {
        get { return (int)this[@"throttlingInterval"]; }
        set { this[@"throttlingInterval"] = value; }
    }

    #endregion
}
