using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Common.StateProvider
{
    /// <summary>
    /// The state of a collector run's tasks: each registered task starts normal, and each error or
    /// warning reported for it raises its state and its target's. The states are kept in the
    /// container's state file (CollectorStateStorage) as they change.
    /// </summary>
    public sealed class TaskStateProvider : IDisposable
    {
        private readonly Dictionary<string, TaskState> tasks = new Dictionary<string, TaskState>(StringComparer.OrdinalIgnoreCase);
        private IScopeProvider scope;
        private CollectorStateStorage storage;

        public void Init(IScopeProvider scopeProvider, string commonPath, string containerId)
        {
            scope = scopeProvider;
            storage = new CollectorStateStorage(commonPath, containerId);
        }

        public void RegisterTasks(params string[] taskIds)
        {
            lock (tasks)
            {
                foreach (var taskId in taskIds.Where(id => !tasks.ContainsKey(id)))
                {
                    tasks[taskId] = new TaskState { TaskId = taskId };
                    storage?.UpdateState(taskId, tasks[taskId]);
                }
            }
        }

        public void ProcessLogRecord(object sender, EventAddingEventArgs e)
        {
            var ev = e.Event;
            var state = ev.Type == 2 ? State.Error : ev.Type == 1 ? State.Warning : State.None;
            if (state == State.None || ev.Task == null)
                return;
            lock (tasks)
            {
                if (!tasks.TryGetValue(ev.Task, out var task))
                    return;
                task.State |= state;
                if (ev.Target != null)
                {
                    var name = scope?.GetItem(ev.Target)?.Name ?? ev.Target;
                    var target = task.Targets.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (target == null)
                        task.Targets.Add(target = new TargetState { Name = name });
                    target.State |= state;
                }
                storage?.UpdateState(task.TaskId, task);
            }
        }

        /// <summary>
        /// The tasks' states combined: the worst state of all, each target's worst.
        /// </summary>
        public TaskState GetState()
        {
            var result = new TaskState();
            lock (tasks)
            {
                foreach (var task in tasks.Values)
                {
                    result.State |= task.State;
                    foreach (var target in task.Targets)
                    {
                        var combined = result.Targets.FirstOrDefault(t => string.Equals(t.Name, target.Name, StringComparison.OrdinalIgnoreCase));
                        if (combined == null)
                            result.Targets.Add(combined = new TargetState { Name = target.Name });
                        combined.State |= target.State;
                    }
                }
            }
            return result;
        }

        public void Dispose()
        {
            lock (tasks)
                tasks.Clear();
        }
    }
}
