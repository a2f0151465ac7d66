using sessioninterfaces.ComputerCollectionTypes;

namespace EventManager.UI.DiscoveryControls
{
    /// <summary>
    /// A scope control: the source it edits, checked before the scope item is added.
    /// </summary>
    public interface ISourceValidatable
    {
        SharedObjectSource Source { get; }

        bool ValidateSource();
    }
}
