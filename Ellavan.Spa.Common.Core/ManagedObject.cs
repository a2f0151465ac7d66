namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// A managed object as the collectors name it: its node name and the name shown to the user.
    /// </summary>
    public class ManagedObject : IManagedObject
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A managed object's node name (a Guid) and the name shown to the user.
    /// </summary>
    public interface IManagedObject
    {
        string Name { get; }

        string DisplayName { get; }
    }
}
