using System.Collections.Generic;

namespace Ellavan.SQLA.Common.StateProvider
{
    public class TaskState
    {
        public string TaskId { get; set; }

        public State State { get; set; }

        public List<TargetState> Targets { get; set; } = new List<TargetState>();
    }

    public class TargetState
    {
        public string Name { get; set; }

        public State State { get; set; }
    }
}
