/*
 * Defines the stages of the examining workflow, from the two EULAs through progress and completion
 * to settings. It also declares the holder of the current stage, domain and user. The holder
 * exposes a cancellable examine command that yields a LockoutExaminingResult, plus back and
 * closing commands and a CloseRequired flag.
 */
using System.Windows.Input;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.ViewModels.Common.Commands;
namespace Ellavan.ALE.ViewModels.Common {
public enum ExaminingState {
MainEula,
UsageStatisticsEula,
Initialize,
InProgress,
Completed,
Settings
}
    public interface IStateHolder {
        string Title { get; }
        ExaminingState State { get; set; }
        IDomain Domain { get; set; }
        User User { get; set; }

        AsyncCancellableRelayCommand<LockoutExaminingResult> ExamineCommand { get; }
        bool CloseRequired { get; }
        ICommand BackCommand { get; }
        RaisableCommand ClosingCommand { get; }
    }
}
