/*
 * Extension methods that read the task's DML settings: each returns false while DML is disabled
 * and otherwise tests its own flag in Mode, so with both flags set both return true.
 */
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.Helpers
{
    public static class TaskInfoHelper
    {
        public static bool IsTriggerEnabled(this TaskInfo taskInfo)
        {
            if (!taskInfo.DmlConfig.Enabled)
            {
                return false;
            }
            return (taskInfo.DmlConfig.Mode & DMLMode.Trigger) == DMLMode.Trigger;
        }

        public static bool IsTriggerlessEnabled(this TaskInfo taskInfo)
        {
            if (!taskInfo.DmlConfig.Enabled)
            {
                return false;
            }
            return (taskInfo.DmlConfig.Mode & DMLMode.Triggerless) == DMLMode.Triggerless;
        }
    }
}
