namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// A managed object as the collectors name it: its node name and the name shown to the user.
    /// </summary>
    public class ManagedObject
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
