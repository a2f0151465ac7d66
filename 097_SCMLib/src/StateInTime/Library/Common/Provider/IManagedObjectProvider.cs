/*
 * Looks up a managed object of type T by its string id.
 */
namespace SCMLib.StateInTime.Library.Common.Provider
{
    public interface IManagedObjectProvider<T>
    {
        T Get(string managedObjectId);
    }
}
