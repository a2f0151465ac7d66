/*
 * Gives the read-only shape of one computer item: its name.
 */
namespace ComputerCollectionManagement.Interfaces
{
    public interface IComputerItem
    {
        string Name { get; }
    }
}
