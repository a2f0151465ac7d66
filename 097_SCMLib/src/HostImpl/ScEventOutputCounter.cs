/*
 * Decorates another event output: every written event is passed on and counted, and Flush just
 * forwards without resetting the count.
 */
using SCMLib.Streams.Util;
using SCMLib.DatabaseManagement;

namespace SCMLib.HostImpl
{
    #region ScEventCounter

    public class ScEventOutputCounter : IOutputConveyer<ScEvent>
    {
        private IOutputConveyer<ScEvent> outputConveyer;
        private int count;

        public ScEventOutputCounter(IOutputConveyer<ScEvent> nextOutput)
        {
            outputConveyer = nextOutput;
        }

        public int Count { get { return count; } }
        private void SetCount(int _val) { count = _val; }

        public void Write(ScEvent t)
        {
            outputConveyer.Write(t);
            // The count goes up only after the downstream Write returns, so an event whose write
            // throws is not counted.
            var _val = Count; SetCount(_val+1);
        }

        public void Flush()
        {
            outputConveyer.Flush();
        }
    }

    #endregion ScEventCounter
}
