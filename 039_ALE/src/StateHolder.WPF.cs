/*
 * Holds the main window's current screen state and the command that runs the lockout examination.
 * State changes go through OnBackCommand, which remembers the previous state so that BackCommand
 * can return to it. While the settings screen is shown, assignments to State only record the state
 * to return to. PerformLockoutExamining builds an examiner for the current Domain and User on a
 * worker thread and releases it afterwards. Closing during an examination first asks the user,
 * then cancels the command, waits through the delayer, and finally sets CloseRequired.
 */
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using System.Threading.Tasks;
using System.Threading;
using ISettings = Ellavan.ALE.Infrastructure.API.Application.ISettings;

internal sealed class ExaminingViewModel3 : ViewModelBase, IStateHolder
{
    private readonly IAccountLockoutExaminerCreator accountLockoutExaminerCreator;
    private readonly IUserInteraction userInteraction;
    private readonly IDelayer delayer;

    private ExaminingState examiningState;
    /// <summary>
    /// The state BackCommand returns to: either the previous state after a normal change, or the
    /// state assigned while Settings was shown.
    /// </summary>
    private ExaminingState examiningStateObsolete;
    private bool closeRequired;
    private bool requestCancelExamining;
    private IDomain domain;
    private User user;
    private readonly AsyncCancellableRelayCommand<LockoutExaminingResult> examineCommand;
    private readonly ICommand backCommand;
    private readonly RaisableCommand openSettingsCommand;
    private readonly RaisableCommand closingCommand;

    public ExaminingViewModel3(ISettings settings, IAccountLockoutExaminerCreator injectedAccountLockoutExaminerCreator, IUserInteraction injectedUserInteraction, IDelayer injectedDelayerService)
    {
        this.accountLockoutExaminerCreator = injectedAccountLockoutExaminerCreator;
        this.userInteraction = injectedUserInteraction;
        this.delayer = injectedDelayerService;
        // The obsolete state starts equal to the initial state, so Back before any change leaves
        // the state as it is.
        this.examiningState = settings.RequiredEula ? ExaminingState.MainEula : ExaminingState.Initialize;
        this.examiningStateObsolete = this.examiningState;
        this.examineCommand = new AsyncCancellableRelayCommand<LockoutExaminingResult>(PerformLockoutExamining, null);
        this.closingCommand = new RelayCommand(Close, CanClose);
        this.closeRequired = false;
        this.requestCancelExamining = false;
        // The lambda reads the field each time it runs, not at construction, so Back always uses
        // the latest remembered state.
        this.backCommand = new RelayCommand(() => OnBackCommand(this.examiningStateObsolete));
        this.openSettingsCommand = new RelayCommand(OpenSettings, CanOpenSettings);
    }

    public ExaminingState State
    {
        get { return this.examiningState; }
        set
        {
            // For example, with Settings shown, assigning Examining stores it and stays on
            // Settings; Back then moves to Examining and remembers Settings.
            if (this.examiningState == ExaminingState.Settings)
            {
                this.examiningStateObsolete = value;
                return;
            }
            OnBackCommand(value);
        }
    }

    public IDomain Domain
    {
        get { return this.domain; }
        set { this.domain = value; }
    }

    public User User
    {
        get { return this.user; }
        set { this.user = value; }
    }

    public AsyncCancellableRelayCommand<LockoutExaminingResult> ExamineCommand
    {
        get { return this.examineCommand; }
    }

    public bool CloseRequired
    {
        get { return this.closeRequired; }
        private set { this.SetProperty(ref this.closeRequired, value); }
    }

    public ICommand BackCommand
    {
        get { return this.backCommand; }
    }

    public RaisableCommand OpenSettingsCommand
    {
        get { return openSettingsCommand; }
    }

    public RaisableCommand ClosingCommand
    {
        get { return closingCommand; }
    }

    public string Title
    {
        get { return this.State != ExaminingState.Settings ? Localization.MainWindowTitle : Localization.Settings; }
    }

    private Task<LockoutExaminingResult> PerformLockoutExamining(CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            // Domain and User are read when the task runs, so they must be set before ExecuteAsync
            // is called.
            var context = new ExaminingContext(this.Domain, this.User, cancellationToken);
            // The examiner is released in finally, even when InvestigateLockout throws. The
            // creator must also implement IReleasableFactory; otherwise the cast throws
            // InvalidCastException.
            IAccountLockoutExaminer examiner = Utils.CreateUsingCastleFactory<IAccountLockoutExaminer>(
                () => this.accountLockoutExaminerCreator.CreateExaminer(context));
            try
            {
                return examiner.InvestigateLockout();
            }
            finally
            {
                ((IReleasableFactory)this.accountLockoutExaminerCreator).Release(examiner);
            }
        });
    }

    private void OnBackCommand(ExaminingState newState)
    {
        // Saving the current state before the change makes repeated Back calls toggle: from state
        // A with B remembered, Back gives B with A remembered, and Back again gives A.
        examiningStateObsolete = examiningState;
        // The callback refreshes OpenSettingsCommand's availability and raises the change for
        // Title, which depends on State.
        this.SetProperty(ref examiningState, newState,
            () =>
            {
                OpenSettingsCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged("Title");
            }, nameof(State));
    }

    private void Close()
    {
        // If the user declines, nothing changes and the window stays open.
        if (this.ExamineCommand.Execution.IsInProgress)
        {
            if (this.userInteraction.AskQuestion(Localization.QuestionCloseRunningApp))
            {
                // Subscribing to Completed lets the command's completion also set CloseRequired,
                // alongside CancelExamining's own path.
                this.ExamineCommand.Completed += CloseRequestCompleted;
                this.requestCancelExamining = true;
                // requestCancelExamining is never reset, so once the user confirms, ClosingCommand
                // stays disabled.
                ClosingCommand.RaiseCanExecuteChanged();
                // Runs on a worker thread so the delay after cancelling does not block the UI.
                Task.Run(() => CancelExamining());
            }
        }
        else
        {
            this.CloseRequired = true;
        }
    }

    private void CloseRequestCompleted(object sender, System.EventArgs e)
    {
        this.CloseRequired = true;
    }

    private void CancelExamining()
    {
        var cancelCommand = this.ExamineCommand.CancelCommand;
        if (this.ExamineCommand.Execution.IsInProgress)
        {
            cancelCommand.Execute(null);
            // After requesting cancellation, CancelExamining waits through the delayer before
            // setting CloseRequired, whether or not the command has completed.
            this.delayer.Delay(6);
        }
        // Set on both paths, so the close goes ahead even if the examination had already ended.
        CloseRequired = true;
    }

    private bool CanClose()
    {
        return !this.requestCancelExamining;
    }

    private void OpenSettings()
    {
        this.State = ExaminingState.Settings;
    }

    private bool CanOpenSettings()
    {
        // Settings cannot be opened again while it is already the current state.
        return (this.State != ExaminingState.Settings);
    }
}
