/*
 * Holds a task's title, priority and enabled flag through getter and setter pairs, with no
 * validation. Values that were never set keep their defaults: a null title, zero priority and
 * false. The fields are hidden from the debugger view.
 */
using System.Diagnostics;

internal class TaskOptions
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _title;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _priority;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _enabled;

    public string GetTitle()
    {
        return _title;
    }

    public void SetTitle(string title)
    {
        _title = title;
    }

    public int GetPriority()
    {
        return _priority;
    }

    public void SetPriority(int priority)
    {
        _priority = priority;
    }

    public bool GetEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }
}
