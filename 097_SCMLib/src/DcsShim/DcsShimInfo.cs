/*
 * Carries a cancellation event name and the shim process id, unchanged after construction, as the
 * info argument that DcsShimListener.PerformAction passes to DcsEvent handlers.
 */
using System;

namespace SCMLib.DcsShim
{
    [Serializable]
    public class DcsShimInfo
    {
        private readonly string m_cancellationEventName;
        private readonly int m_shimProcessId;

        public DcsShimInfo(string cancellationEventName, int shimProcessId)
        {
            m_cancellationEventName = cancellationEventName;
            m_shimProcessId = shimProcessId;
        }

        public string CancellationEventName => m_cancellationEventName;

        public int ShimProcessId => m_shimProcessId;
    }
}
