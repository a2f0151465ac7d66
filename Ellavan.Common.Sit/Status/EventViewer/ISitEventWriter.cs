namespace Ellavan.Common.Sit.Status.EventViewer
{
    /// <summary>
    /// Reports a change of a container's or an item's level to the event viewer.
    /// </summary>
    public interface ISitEventWriter
    {
        void WriteStatusChanged(string containerName, string itemName, StatusLevel level, string message);
    }
}
