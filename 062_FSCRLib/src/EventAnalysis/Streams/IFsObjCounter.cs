/*
 * Like a plain counter, but the number read depends on the ReportOptions flags passed.
 */
using FSCRLib.TaskInfo;

namespace FSCRLib.EventAnalysis.Streams
{
    public interface IFsObjCounter
    {
        void RefreshCount();
        int GetNumOf(ReportOptions flags);
    }
}
