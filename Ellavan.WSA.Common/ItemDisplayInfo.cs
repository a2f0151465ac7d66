namespace Ellavan.WSA.Common
{
    /// <summary>
    /// How a monitored item (server, range, container) of a plan is shown: its kind, its display name and
    /// the id of the item it came from.
    /// </summary>
    public class ItemDisplayInfo
    {
        public ItemDisplayInfo(string type, string displayName, string id)
        {
            Type = type;
            DisplayName = displayName;
            Id = id;
        }

        public string Type { get; private set; }
        public string DisplayName { get; private set; }
        public string Id { get; private set; }
    }
}
