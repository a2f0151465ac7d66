/*
 * Declares a bindable view of a task that produces a TResult. It exposes status flags, the result,
 * the exception details and an error message, and inherits INotifyPropertyChanged so bindings can
 * pick up changes as the task runs and finishes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
namespace Ellavan.ALE.ViewModels.Common.Commands 
{
    public interface INotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        string ErrorMessage { get; }
        AggregateException Exception { get; }
        Exception InnerException { get; }
        bool IsCanceled { get; }
        bool IsCompleted { get; }
        bool IsFaulted { get; }
        bool IsInProgress { get; }
        bool IsSuccessfullyCompleted { get; }
        TaskStatus Status { get; }
        TResult Result { get; }
    }
}
