/*
 * Extends IShellContext with the main window's help and Ellavan navigation commands and its
 * content slots. Each slot, from the EULAs to user input, is typed as plain object.
 * UserInteraction is the only strongly typed member.
 */
using System.Windows.Input;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;

internal interface IMainShellContext : IShellContext
{
    ICommand GoToHelpCenterCommand { get; }
    ICommand GoToEllavanCommand { get; }

    object UsageStatisticsEula { get; }
    object MainEula { get; }
    object Settings { get; }
    object UpdateNotifier { get; }
    object EllavanAdBanner { get; }
    object ExaminingResult { get; }
    object License { get; }
    object ProgressIndicator { get; }
    object StateHolder { get; }
    object UserInput { get; }
    IUserInteraction UserInteraction { get; }
}
