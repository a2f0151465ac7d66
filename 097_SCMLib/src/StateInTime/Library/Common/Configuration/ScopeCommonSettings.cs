namespace SCMLib.StateInTime.Library.Common.Configuration
{
    /// <summary>
    /// A scope of a monitoring plan, by its name and type text.
    /// </summary>
    public class ScopeCommonSettings : IScopeCommonSettings
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }
}
