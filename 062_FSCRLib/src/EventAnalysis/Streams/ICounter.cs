/*
 * Pairs a refresh call with a read of the current number.
 */
namespace FSCRLib.EventAnalysis.Streams
{
    public interface ICounter
    {
        void RefreshCount();
        int GetNumOf();
    }
}
