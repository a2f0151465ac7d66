/*
 * Defines the work unit a processor runs and the result codes it reports.
 */
namespace TaskLib
{
    public enum TaskExecutionStatusEnum
    {
        Success = 1,
        Failed,
        FailedByException,
        RetryNeeded
    }
    public interface ITask
    { 
        TaskExecutionStatusEnum Execute();
    }
}
