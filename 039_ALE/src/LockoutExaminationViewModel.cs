/*
 * Turns a lockout examination run into a per-computer result tree, an error list and a generated
 * report. The constructor subscribes to the shared examine command's Started and Completed events.
 * Between them, this instance is registered with Logger as an appender, so Error calls made during
 * the run go into the error list. On successful completion the reasons are grouped into
 * ComputerListItem nodes and passed with the errors to the report generator, whose output enables
 * the open-results command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;

internal sealed class LockoutExaminationViewModel : ViewModelBase, ILogAppender
{
    readonly IStateHolder _stateHolder;
    readonly IReportGenerator _service;
    readonly ObservableCollection<ComputerListItem> _results;
    readonly IList<ErrorEntry> _errors;

    string _formattedResults;

    readonly RaisableCommand _startOverCommand;
    readonly RaisableCommand _openResultsCommand;

    public LockoutExaminationViewModel(IStateHolder stateHolder, IReportGenerator service)
    {
        _stateHolder = stateHolder;
        _service = service;

        _results = new ObservableCollection<ComputerListItem>();
        _errors = new List<ErrorEntry>();

        _startOverCommand = new RelayCommand(() => _stateHolder.State = ExaminingState.Initialize, null);

        // The can-execute check turns true only after _FillResult has stored a non-empty report
        // string.
        _openResultsCommand = new RelayCommand(() => _service.SetOutputPath(_formattedResults),
                                               () => !string.IsNullOrEmpty(_formattedResults));

        _stateHolder.ExamineCommand.Started += _OnCommandStarted;
        _stateHolder.ExamineCommand.Completed += _OnCommandCompleted;
    }

    #region Public

    public RaisableCommand StartOverCommand => _startOverCommand;

    public RaisableCommand OpenResultsCommand => _openResultsCommand;

    public IEnumerable Result => _results;

    public IEnumerable Errors => _errors;

    public string UserName => _stateHolder.User?.NTAccount.Value;

    public bool? IsUserLockedOut => _stateHolder.User?.IsLockedOut;

    public void Debug(string Message)
    {
    }

    public void Error(string Message)
    {
        // Ignores a message if IsEqual matches it to the Name of an existing entry, so repeated
        // log errors show once.
        if (_errors.All(error => !error.Name.IsEqual(Message)))
            _errors.Add(new ErrorEntry(Message));
    }

    public void Fatal(string Message)
    {
    }

    public void Info(string Message)
    {
    }

    public void Warning(string Message)
    {
    }

    #endregion

    #region Private

    void _OnCommandStarted(object sender, EventArgs e)
    {
        // Logging goes to this instance only between Started and Completed, which removes it
        // again.
        Logger.AddAppender(this);

        _results.Clear();
        _errors.Clear();
    }

    void _OnCommandCompleted(object sender, EventArgs e)
    {
        Logger.RemoveAppender(this);

        // Raised so that bindings read the user's lockout flag again after the run.
        RaisePropertyChanged(nameof(IsUserLockedOut));

        // The sender is assumed to be the examine command with this result type. Results are
        // filled only when its execution completed successfully.
        var command = (AsyncCancellableRelayCommand<LockoutExaminingResult>)sender;
        if (command.Execution.IsSuccessfullyCompleted)
            _FillResult(command.Execution.Result);
    }

    void _FillResult(LockoutExaminingResult result)
    {
        // The copy is taken before the unresolved-IP message is inserted. The on-screen list then
        // gets the display wording and the report copy gets the wording meant for saving.
        var errors = new List<ErrorEntry>(_errors);
        if (result.SkippedComputers.Any())
        {
            var unresolvedIPs = string.Join(", ", result.SkippedComputers.Select(item => item.HostName));
            var error = Localization.UnableExamineUnresolvedIPs.AsFormat(unresolvedIPs);
            _errors.Insert(0, new ErrorEntry(error));

            var error2SaveInFile = Localization.UnableExamineUnresolvedIPsToSave.AsFormat(unresolvedIPs);
            errors.Insert(0, new ErrorEntry(error2SaveInFile));
        }

        var computerItems = new Dictionary<string, ComputerListItem>();
        // Reasons are grouped by HostName. For example, two reasons for the same host share one
        // ComputerListItem, created and listed when that host first appears.
        foreach (var item in result.Reasons)
        {
            ComputerListItem computerNode;
            if (!computerItems.TryGetValue(item.Workstation.HostName, out computerNode))
            {
                computerNode = new ComputerListItem(item.Workstation);
                computerItems.Add(item.Workstation.HostName, computerNode);
                _results.Add(computerNode);
            }

            var originReason = item as OriginReason;
            if (originReason != null)
            {
                // If an origin with the same Description already exists, its issues are merged
                // into that node. If the matching node is not an OriginNode, a new OriginNode is
                // added beside it.
                var originNode = computerNode.Nodes.FirstOrDefault(i => i.Name == originReason.Description);
                if (originNode != null && originNode is OriginNode)
                    ((OriginNode)originNode).MergeIssues(originReason.Issues);
                else
                    computerNode.Nodes.Add(new OriginNode(originReason));
            }
            else
            {
                // Only origin reasons and failed-examination reasons produce nodes. Any other
                // reason type is ignored.
                var scanFailedReason = item as FailedExaminationReason;
                if (scanFailedReason != null)
                    computerNode.Nodes.Add(new ErrorEntry(scanFailedReason.Description));
            }
        }

        _formattedResults = _service.GenerateReport(_stateHolder.User, _results, errors);
    }

    #endregion
}
