/*
 * Exposes one read-only flag that tells whether an item is ready.
 */
namespace TaskLib.Collections
{
    public interface IDeferred

    {
        bool IsReady { get;  }
    }
}
