/*
 * Scope info that adds a string container id to the status component.
 */
namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface IContainerScopeInfo : IScopeInfo
    {
        string ContainerId { get; }
    }
}
