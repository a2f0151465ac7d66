/*
 * Serves as the top-level view model of the main window. It collects the injected child view
 * models and services and exposes them to the view as plain object properties. Run forwards to
 * ApplicationRunner. Two relay commands open fixed localized links through IUserInteraction. No
 * child view model is called from this class; it only stores and returns them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;

internal sealed class ShellViewModel : ViewModelBase, IMainShellContext, IShellContext
{
    /// <summary>
    /// Materialized into a list so the injected sequence is enumerated once, at construction.
    /// </summary>
    private readonly IReadOnlyCollection<IBackgroundService> backgroundServices;
    private readonly ApplicationRunner applicationLogic;
    private readonly ICommand goToEllavanCommand;
    private readonly ICommand goToHelpCenterCommand;
    private readonly IUserInteraction userInteraction;
    /// <summary>
    /// Held as object: this class only hands these instances to bindings and never calls their
    /// members.
    /// </summary>
    private readonly object stateHolder;
    private readonly object license;
    private readonly object settings;
    private readonly object updateNotifier;
    private readonly object ellavanAdBanner;
    private readonly object usageStatisticsEula;
    private readonly object mainEula;
    private readonly object userInput;
    private readonly object progressIndicator;
    private readonly object examiningResult;

    public ShellViewModel(IEnumerable<IBackgroundService> injectedBackgroundServices, IUserInteraction injectedUserInteraction, IStateHolder stateHolder, IUserInputViewModel userInput, ILicenseViewModel licenseInfo, ExaminingViewModel2 progressIndicator, LockoutExaminationViewModel examiningResult, AccountSelector mainEula, ExaminerViewModel usageStatisticsEula, INotificationState updateNotifier, BannerViewModel ellavanAdBanner, SettingsViewModel settings, ApplicationRunner applicationLogic)
    {
        // ToList enumerates the sequence at once, so a null sequence throws here, before any field
        // is set.
        this.backgroundServices = injectedBackgroundServices.ToList();
        this.userInteraction = injectedUserInteraction;
        this.license = licenseInfo;
        this.applicationLogic = applicationLogic;
        this.stateHolder = stateHolder;
        this.userInput = userInput;
        this.progressIndicator = progressIndicator;
        this.examiningResult = examiningResult;
        // Fields are named after their role, not the parameter's type: usageStatisticsEula holds
        // the ExaminerViewModel, mainEula the AccountSelector, progressIndicator the
        // ExaminingViewModel2 and examiningResult the LockoutExaminationViewModel.
        this.usageStatisticsEula = usageStatisticsEula;
        this.mainEula = mainEula;
        this.updateNotifier = updateNotifier;
        this.ellavanAdBanner = ellavanAdBanner;
        this.settings = settings;
        // Both commands are created once, so the getters always return the same instances to
        // bindings.
        this.goToEllavanCommand = new RelayCommand(GoToEllavan);
        this.goToHelpCenterCommand = new RelayCommand(GoToHelpCenter);
    }

    public ICommand GoToEllavanCommand
    {
        get { return goToEllavanCommand; }
    }

    public ICommand GoToHelpCenterCommand
    {
        get { return goToHelpCenterCommand; }
    }

    public IUserInteraction UserInteraction
    {
        get { return userInteraction; }
    }

    public object StateHolder
    {
        get { return stateHolder; }
    }

    public object License
    {
        get { return license; }
    }

    public object Settings
    {
        get { return settings; }
    }

    public object UpdateNotifier
    {
        get { return updateNotifier; }
    }

    public object EllavanAdBanner
    {
        get { return ellavanAdBanner; }
    }

    public object UsageStatisticsEula
    {
        get { return usageStatisticsEula; }
    }

    public object MainEula
    {
        get { return mainEula; }
    }

    public object UserInput
    {
        get { return userInput; }
    }

    public object ProgressIndicator
    {
        get { return progressIndicator; }
    }

    public object ExaminingResult
    {
        get { return examiningResult; }
    }

    /// <summary>
    /// Delegates to ApplicationRunner.Execute, which waits synchronously for the examination, so
    /// the calling thread is blocked for the whole run.
    /// </summary>
    public RunResult Run(string[] commandLineArgs)
    {
        return applicationLogic.Execute(commandLineArgs);
    }

    private void GoToEllavan()
    {
        // Opens the localized link through the injected user-interaction service; GoToHelpCenter
        // works the same way with the help-center link.
        UserInteraction.GoToLink(Localization.EllavanWebsiteLink);
    }

    private void GoToHelpCenter()
    {
        UserInteraction.GoToLink(Localization.HelpCenterLink);
    }
}
