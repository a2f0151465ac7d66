/*
 * Counts uploading sessions per task context and keeps every count behind one lock. Each public
 * method wraps a private Core helper in ExecuteLocked. The Core helpers read and write the
 * dictionary through GetCount and SetCount, which treat a missing key as zero and drop a key once
 * its count returns to zero. The conditional variants test and change a count inside the same
 * lock, so no other caller can slip in between the check and the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;


namespace SCMLib.StateInTime.ProviderManager
{
    public class UploadingSessionsCounter
    {
        /// <summary>
        /// Holds only contexts whose count is nonzero, because SetCount removes an entry when it
        /// reaches zero.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext, int> counters;

        private readonly object syncRoot;

        /// <summary>
        /// The condition sees the current count, and the count rises by one only when the condition
        /// returns true. For example, with the condition c =&gt; c &lt; 2, a stored count of 1
        /// returns true and becomes 2, while a count of 2 returns false and stays 2.
        /// </summary>
        private bool TryIncrementCore(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context, System.Func<int, bool> condition)
        {
            if (condition.Invoke(GetCount(context)))
            {
                IncrementCore(context);
                return true;
            }
            return false;
        }

        private bool TryDecrementCore(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context, System.Func<int, bool> condition)
        {
            if (condition.Invoke(GetCount(context)))
            {
                DecrementCore(context);
                return true;
            }
            return false;
        }

        private void IncrementCore(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context)
        {
            SetCount(context, GetCount(context) + 1);
        }

        /// <summary>
        /// This decrement has no condition: a context with no entry reads 0 and then stores -1.
        /// </summary>
        private void DecrementCore(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context)
        {
            SetCount(context, GetCount(context) - 1);
        }

        /// <summary>
        /// Zero counts are never kept as keys, so a match here means a context with a nonzero
        /// count.
        /// </summary>
        private bool AnyContextCore(System.Func<SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext, bool> predicate)
        {
            return counters.Keys.Any(predicate);
        }

        private int GetCount(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context)
        {
            if (!counters.ContainsKey(context))
            {
                return 0;
            }
            return counters[context];
        }

        /// <summary>
        /// Reaching zero deletes the entry instead of storing 0; for example, a count of 1 that is
        /// decremented removes the key.
        /// </summary>
        private void SetCount(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context, int count)
        {
            if (count == 0 && counters.ContainsKey(context))
            {
                counters.Remove(context);
                return;
            }
            counters[context] = count;
        }

        public UploadingSessionsCounter()
        {
            syncRoot = new object();
            counters = new System.Collections.Generic.Dictionary<SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext, int>();
        }

        public void Increment(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context)
        {
            ExecuteLocked(delegate
            {
                IncrementCore(context);
            });
        }

        public void Decrement(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context)
        {
            ExecuteLocked(delegate
            {
                DecrementCore(context);
            });
        }

        public bool IncrementIfValueIsInCondition(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context, System.Func<int, bool> condition)
        {
            return ExecuteLocked(() => TryIncrementCore(context, condition));
        }

        public bool DecrementIfValueIsInCondition(SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext context, System.Func<int, bool> condition)
        {
            return ExecuteLocked(() => TryDecrementCore(context, condition));
        }

        public bool IsAnySessions(System.Func<SCMLib.StateInTime.Library.Common.ContextTaskExecutor.SitTaskContext, bool> predicate)
        {
            return ExecuteLocked(() => AnyContextCore(predicate));
        }

        /// <summary>
        /// The result is captured in a closure so that value-returning calls reuse the single
        /// Action-based lock path.
        /// </summary>
        private T ExecuteLocked<T>(System.Func<T> func)
        {
            T result = default(T);
            ExecuteLocked(delegate
            {
                result = func();
            });
            return result;
        }

        /// <summary>
        /// Every public member goes through this lock, and the condition and predicate delegates
        /// run while it is held.
        /// </summary>
        private void ExecuteLocked(System.Action action)
        {
            lock (syncRoot)
            {
                action();
            }
        }

    }
}
