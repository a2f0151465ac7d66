namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// Gives the default instance of a settings node descriptor.
    /// </summary>
    public static class InstanceSettingsTemplate<T> where T : new()
    {
        public static T GetDefault()
        {
            return new T();
        }
    }
}
