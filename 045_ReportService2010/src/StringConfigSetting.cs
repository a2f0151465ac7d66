/// <summary>
/// Option set holding one string setting, NameSetting, which the constructor adds to the set.
/// </summary>
internal sealed class StringConfigSetting : OptionSet
{
    public readonly ConfigSetting<string> NameSetting = new ConfigSetting<string>(StringResolver.GetString(-1851561556), StringResolver.GetString(-1851561567));

    public StringConfigSetting()
        : base(StringResolver.GetString(-1851561658), StringResolver.GetString(-1851561611))
    {
        Add(NameSetting);
    }
}
