/*
 * Callback contract that checks shim data against a process id and then acts on it.
 */
namespace SCMLib.DcsShim
{
    public interface IDcsShimListener
    {
        bool CheckState(DcsShimData data, int shimPid);

        void PerformAction(DcsShimInfo info, DcsShimData data);
    }
}
