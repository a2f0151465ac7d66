using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ellavan.ALE.ViewModels.Common.Commands
{
    /// <summary>
    /// Follows one task and raises the changes of its state when it ends.
    /// </summary>
    public sealed class NotifyTaskCompletion<TResult> : INotifyTaskCompletion<TResult>
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            if (!task.IsCompleted)
                TaskCompletion = WatchTaskAsync(task);
            else
                TaskCompletion = System.Threading.Tasks.Task.CompletedTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task<TResult> Task { get; }

        /// <summary>
        /// Ends after the task and after the change notices; it never faults.
        /// </summary>
        public Task TaskCompletion { get; }

        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);
        public TaskStatus Status => Task.Status;
        public bool IsCompleted => Task.IsCompleted;
        public bool IsInProgress => !Task.IsCompleted;
        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
        public bool IsCanceled => Task.IsCanceled;
        public bool IsFaulted => Task.IsFaulted;
        public AggregateException Exception => Task.Exception;
        public Exception InnerException => Exception?.InnerException;
        public string ErrorMessage => InnerException?.Message;

        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
            }

            var handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (var name in new[] { nameof(Status), nameof(IsCompleted), nameof(IsInProgress) })
                handler(this, new PropertyChangedEventArgs(name));
            if (task.IsCanceled)
                handler(this, new PropertyChangedEventArgs(nameof(IsCanceled)));
            else if (task.IsFaulted)
            {
                foreach (var name in new[] { nameof(IsFaulted), nameof(Exception), nameof(InnerException), nameof(ErrorMessage) })
                    handler(this, new PropertyChangedEventArgs(name));
            }
            else
            {
                handler(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
                handler(this, new PropertyChangedEventArgs(nameof(Result)));
            }
        }
    }
}
