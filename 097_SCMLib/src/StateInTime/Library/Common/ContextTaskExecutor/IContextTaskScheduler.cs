/*
 * Runs actions tied to a context of type T on a new or the current thread; also declares
 * SitSessionLocation.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.ContextTaskExecutor
{
    public interface IContextTaskScheduler<T>
    {
        void ScheduleInNewThread(Action action, T context);
        void ScheduleInCurrentThread(Action action, T context);
    }

    public enum SitSessionLocation
    {
        Local,
        Remote
    }
}
