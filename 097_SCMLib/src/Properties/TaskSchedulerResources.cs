namespace SCMLib.Properties
{
    /// <summary>
    /// The texts the Task Scheduler wrappers show for triggers and actions.
    /// </summary>
    internal static class TaskSchedulerResources
    {
        public const string TriggerBoot1 = "At system startup";
        public const string TriggerIdle1 = "When computer is idle";
        public const string TriggerOther = "{0} trigger starting {1}";
        public const string ExecAction = "Start a program: {0} {1} (in {2}, action {3})";
    }
}
