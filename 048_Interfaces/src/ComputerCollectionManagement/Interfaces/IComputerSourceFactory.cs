/*
 * Turns a shared discovery object into a computer source behind one abstraction.
 */
namespace ComputerCollectionManagement.Interfaces
{
    public interface IComputerSourceFactory
    {
        IComputerSource MakeSource(sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject sobj);
    }
}
