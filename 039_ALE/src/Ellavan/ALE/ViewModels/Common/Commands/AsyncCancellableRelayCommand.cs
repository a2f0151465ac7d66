using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ellavan.ALE.ViewModels.Common.Commands
{
    /// <summary>
    /// Runs a cancellable task: Startings lets a listener refuse the start (Cancel), Started and
    /// Completed bracket each run, Execution follows the last run and CancelCommand cancels it.
    /// </summary>
    public sealed class AsyncCancellableRelayCommand<TResult> : RaisableCommand, INotifyPropertyChanged
    {
        private readonly Func<CancellationToken, Task<TResult>> command;
        private readonly Func<bool> canExecute;
        private readonly CancelAsyncCommand cancelCommand;
        private INotifyTaskCompletion<TResult> execution;

        public AsyncCancellableRelayCommand(Func<CancellationToken, Task<TResult>> command, Func<bool> canExecute)
        {
            this.command = command;
            this.canExecute = canExecute;
            cancelCommand = new CancelAsyncCommand();
            // No run yet: a finished, empty execution, so callers can always ask about it.
            execution = new NotifyTaskCompletion<TResult>(Task.FromResult(default(TResult)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<CancelEventArgs> Startings;

        public event EventHandler Started;

        public event EventHandler Completed;

        public INotifyTaskCompletion<TResult> Execution
        {
            get { return execution; }
            private set
            {
                execution = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Execution)));
            }
        }

        public ICommand CancelCommand
        {
            get { return cancelCommand; }
        }

        public override bool CanExecute(object parameter)
        {
            return execution.IsCompleted && (canExecute == null || canExecute());
        }

        public override async void Execute(object parameter)
        {
            await ExecuteAsync();
        }

        /// <summary>
        /// The returned task ends after Completed has been raised; a refused start returns a
        /// finished task and leaves Execution as it was.
        /// </summary>
        public async Task ExecuteAsync()
        {
            var startings = new CancelEventArgs();
            Startings?.Invoke(this, startings);
            if (startings.Cancel)
                return;

            cancelCommand.NotifyCommandStarting();
            var run = new NotifyTaskCompletion<TResult>(command(cancelCommand.Token));
            Execution = run;
            RaiseCanExecuteChanged();
            Started?.Invoke(this, EventArgs.Empty);
            await run.TaskCompletion;
            cancelCommand.NotifyCommandFinished();
            RaiseCanExecuteChanged();
            Completed?.Invoke(this, EventArgs.Empty);
        }

        private sealed class CancelAsyncCommand : RaisableCommand
        {
            private CancellationTokenSource cts = new CancellationTokenSource();
            private bool commandExecuting;

            public CancellationToken Token
            {
                get { return cts.Token; }
            }

            public void NotifyCommandStarting()
            {
                commandExecuting = true;
                if (cts.IsCancellationRequested)
                    cts = new CancellationTokenSource();
                RaiseCanExecuteChanged();
            }

            public void NotifyCommandFinished()
            {
                commandExecuting = false;
                RaiseCanExecuteChanged();
            }

            public override bool CanExecute(object parameter)
            {
                return commandExecuting && !cts.IsCancellationRequested;
            }

            public override void Execute(object parameter)
            {
                cts.Cancel();
                RaiseCanExecuteChanged();
            }
        }
    }
}
