namespace PrivaLio
{
    /// <summary>
    /// A long task that ProgressBarF runs on its own thread and may cancel.
    /// </summary>
    public interface ILongTask
    {
        void RunTask();

        void CancelTask();
    }

    /// <summary>
    /// A host that shows the progress of a long task.
    /// </summary>
    public interface IProgressHandler
    {
    }
}
