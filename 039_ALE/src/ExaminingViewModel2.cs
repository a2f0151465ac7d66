using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

/// <summary>
/// View model for the check-in-progress page; it registers itself as a log appender only between
/// the examine command's Started and Completed events, and shows buffered log entries on the page.
/// </summary>
internal sealed class ExaminingViewModel2 : ViewModelBase, ILogAppender
{
    private readonly IStateHolder stateHolder;
    private readonly ITimer timer;
    /// <summary>
    /// Appender calls may come from any thread, so entries are queued here and moved to the bound
    /// collection only by the timer callback through the dispatcher.
    /// </summary>
    private readonly ConcurrentQueue<LogEntry> logQueue;

    private bool inProgress;
    private string message;

    private readonly IProgressIndicator progressIndicator;
    private readonly RaisableCommand back;

    /// <summary>
    /// Записи из лога, отображаемые при выполнении проверки.
    /// </summary>
    private readonly ObservableCollection<LogEntry> logs = new ObservableCollection<LogEntry>();

    /// <param name="stateHolder">Менеджер состояния.</param>
    /// <param name="progressIndicator">Индикатор ход выполнения.</param>
    /// <param name="timer">Таймер.</param>
    public ExaminingViewModel2(
        IStateHolder stateHolder,
        IProgressIndicator progressIndicator,
        ITimer timer)
    {
        // Back is allowed only while no check runs; every change of InProgress must be followed by
        // back.RaiseCanExecuteChanged or the button keeps a stale state.
        back = new RelayCommand(() => stateHolder.State = ExaminingState.Initialize, () => !InProgress);

        this.stateHolder = stateHolder;
        this.progressIndicator = progressIndicator;
        this.timer = timer;

        logQueue = new ConcurrentQueue<LogEntry>();

        // These handlers are never detached here, so the view model lives as long as the examine
        // command.
        this.stateHolder.ExamineCommand.Started += ExamineCommand_Started;
        this.stateHolder.ExamineCommand.Completed += ExamineCommand_Completed;
    }

    /// <summary>
    /// Возвращает индикатор хода выполнения проверки.
    /// </summary>
    public IProgressIndicator ProgressIndicator
    {
        get { return progressIndicator; }
    }

    /// <summary>
    /// Возвращает и задаёт сообщение о ходе проверки.
    /// </summary>
    public string Message
    {
        get { return message; }
        private set { SetProperty(ref message, value); }
    }

    /// <summary>
    /// Возвращает комманду для повтора процесса проверки.
    /// </summary>
    public ICommand RetryCommand
    {
        get { return stateHolder.ExamineCommand; }
    }

    /// <summary>
    /// Возвращает комманду для отмены проверки.
    /// </summary>
    /// <value> The cancel command.</value>
    public ICommand CancelCommand
    {
        get { return stateHolder.ExamineCommand.CancelCommand; }
    }

    /// <summary>
    /// Возвращает комманду, которая возвращает на предыдущую страницу мастера.
    /// </summary>
    public RaisableCommand BackCommand
    {
        get { return back; }
    }

    /// <summary>
    /// Список логов.
    /// </summary>
    public ObservableCollection<LogEntry> Logs
    {
        get { return logs; }
    }

    /// <summary>
    /// Возвращает или задает признак, что проверка в данный момент выполняется...
    /// </summary>
    /// <value><c>true</c> если проверка в данный момент выполняется; в противном случае, <c>false</c>.</value>
    public bool InProgress
    {
        get { return inProgress; }
        private set { SetProperty(ref inProgress, value); }
    }

    /// <summary>
    /// Логирует сообщение с уровнем Debug.
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    public void Debug(string message)
    {
    }

    /// <summary>
    /// Логирует сообщение с уровнем Error
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    public void Error(string message)
    {
        AddLog(message);
    }

    /// <summary>
    /// Логирует сообщение с уровнем Fatal.
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    public void Fatal(string message)
    {
        AddLog(message, true);
    }

    /// <summary>
    /// Логирует сообщение с уровнем Info.
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    public void Info(string message)
    {
        AddLog(message);
    }

    /// <summary>
    /// Логирует сообщение с уровнем Warning.
    /// </summary>
    /// <param name="message">Текст сообщения.</param>
    public void Warning(string message)
    {
        AddLog(message);
    }

    /// <summary>
    /// Only Fatal marks an entry bold; Error, Info and Warning all look the same, and Debug is
    /// dropped.
    /// </summary>
    private void AddLog(string message, bool isBold = false)
    {
        var entry = new LogEntry
        {
            Message = message
        };
        entry.SetFatal(isBold);
        logQueue.Enqueue(entry);
    }

    /// <summary>
    /// Order matters: the appender is added before the log is cleared, and the timer starts last so
    /// it drains a queue that the page is already set up to show.
    /// </summary>
    private void ExamineCommand_Started(object sender, EventArgs e)
    {
        Logger.Info("---Start Examining---");
        Logger.AddAppender(this);
        logs.Clear();
        Message = Localization.ServiceStarting;
        InProgress = true;
        progressIndicator.IsIndeterminate = true;
        progressIndicator.Clear();
        back.RaiseCanExecuteChanged();

        stateHolder.State = ExaminingState.InProgress;

        // Drains the queue periodically with the 0.1 and 0.2 arguments; their units are set by
        // ITimer.
        timer.Start(ProcessLogQueue, 0.1, 0.2);
    }

    private void ExamineCommand_Completed(object sender, EventArgs e)
    {
        // Completion is ignored if the user has already left the page for any state other than
        // InProgress or Settings, so a late result does not pull the wizard back.
        if (stateHolder.State != ExaminingState.InProgress &&
            stateHolder.State != ExaminingState.Settings)
        {
            return;
        }

        // The cast assumes the sender is always the examine command; any other sender throws
        // InvalidCastException.
        var command = (AsyncCancellableRelayCommand<LockoutExaminingResult>)sender;

        if (command.Execution.IsFaulted)
        {
            var innerException = command.Execution.InnerException;

            // Service exceptions are logged as they are; anything else is wrapped so the fatal log
            // entry carries the localized unhandled-error text.
            if (innerException is ServiceException)
            {
                ShowFatalException(innerException);
            }
            else
            {
                ShowFatalException(new AleException(Localization.UnhandledException, innerException));
            }

            EndExaminingInProgress(false);
        }
        else if (command.Execution.IsCanceled)
        {
            Logger.Info(Localization.ExaminingStopped);
            EndExaminingInProgress(false);
        }
        else
        {
            EndExaminingInProgress(true);
        }

        // After the timer stops, one last pass picks up entries that arrived after its final tick;
        // it runs on a task continuation, not on the UI thread.
        timer.StopAsync().ContinueWith(task => ProcessLogQueue(CancellationToken.None));

        // Removed after the finishing messages above so the stop or error entries still reach the
        // page.
        Logger.RemoveAppender(this);
        Logger.Info("---Finish Examining---");
    }

    /// <summary>
    /// Only a successful run moves the wizard to Completed; faulted and cancelled runs stay on this
    /// page with a title chosen from the command's Execution.
    /// </summary>
    private void EndExaminingInProgress(bool isCompleted)
    {
        progressIndicator.IsIndeterminate = false;
        InProgress = false;

        if (isCompleted)
        {
            progressIndicator.Complete();
            stateHolder.State = ExaminingState.Completed;
        }
        else if (stateHolder.ExamineCommand.Execution.IsFaulted)
        {
            Message = Localization.ExaminingStoppedByErrorTitle;
        }
        else
        {
            Message = Localization.ExaminingStoppedTitle;
        }

        back.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Takes at most the count seen at entry, so entries added during the drain wait for the next
    /// tick; if the queue empties early, the buffer is cut to i items, e.g. 5 expected and 3 taken
    /// gives an array of 3.
    /// </summary>
    private void ProcessLogQueue(CancellationToken ct)
    {
        if (logQueue.IsEmpty)
        {
            return; // нет элементов - нечего обрабатывать
        }

        // выбираем все элементы из очереди
        var buffer = new LogEntry[logQueue.Count];

        for (var i = 0; i < buffer.Length; i++)
        {
            LogEntry logMessage;

            if (logQueue.TryDequeue(out logMessage))
            {
                buffer[i] = logMessage;
                // Cancelling mid-drain discards entries already dequeued into the buffer.
                ct.ThrowIfCancellationRequested();
            }
            else
            {
                var array = new LogEntry[i];
                Array.Copy(buffer, array, i);
                buffer = array;
                break;
            }
        }

        ct.ThrowIfCancellationRequested();

        // дорисовываем интерфейс в UI-потоке
        DispatchAction(() => buffer.ForEach(AddLog));
    }

    private void ShowFatalException(Exception exception)
    {
        Logger.Fatal(exception);
    }

    private void AddLog(LogEntry message)
    {
        Logs.Add(message);
    }

    /// <summary>
    /// Mutable struct: SetFatal must be called on the variable itself before it is enqueued,
    /// because a copy would not carry the flag.
    /// </summary>
    public struct LogEntry
    {
        private string message;
        private bool isFatal;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public bool IsFatal()
        {
            return isFatal;
        }

        public void SetFatal(bool value)
        {
            isFatal = value;
        }
    }
}
