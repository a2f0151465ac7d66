/*
 * Holds the current operation type and task type through getter and setter pairs. The constructor
 * sets both to None, and both fields are hidden from the debugger view.
 */
using System.Diagnostics;
using Ellavan.SQLA.Collector.Common;

public sealed class TaskContext
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private OperationType _operation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TaskType _task;

    public TaskContext()
    {
        SetOperationType(OperationType.None);
        SetTaskType(TaskType.None);
    }

    public OperationType GetOperationType()
    {
        return _operation;
    }

    public void SetOperationType(OperationType operation)
    {
        _operation = operation;
    }

    public TaskType GetTaskType()
    {
        return _task;
    }

    public void SetTaskType(TaskType task)
    {
        _task = task;
    }
}
