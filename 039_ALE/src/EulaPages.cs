using Ellavan.ALE;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;

/// <summary>
/// The licence agreement page, shown first while settings require it; accepting leads on to the
/// usage statistics agreement.
/// </summary>
internal sealed class AccountSelector : EulaViewModelBase
{
    private readonly IStateHolder stateHolder;

    public AccountSelector(IUserInteraction userInteraction, IStateHolder stateHolder)
        : base(userInteraction)
    {
        this.stateHolder = stateHolder;
    }

    public override string RtfFileName => "EULA.rtf";

    public override string Title => Localization.LicenseAgreement;

    public override string Description => Localization.ReadAgreement;

    public override bool IsSkipVisible => false;

    protected override void OnAccept()
    {
        stateHolder.State = ExaminingState.UsageStatisticsEula;
    }
}

/// <summary>
/// The usage statistics agreement page: accepting turns the statistics on, skipping leaves them
/// off; either way the agreements are done and the input page follows.
/// </summary>
internal sealed class ExaminerViewModel : EulaViewModelBase
{
    private readonly IStateHolder stateHolder;
    private readonly ISettings settings;

    public ExaminerViewModel(IUserInteraction userInteraction, IStateHolder stateHolder, ISettings settings)
        : base(userInteraction)
    {
        this.stateHolder = stateHolder;
        this.settings = settings;
    }

    public override string RtfFileName => "UsageStatistics.rtf";

    public override string Title => Localization.UsageStatisticsAgreement;

    public override string Description => Localization.HelpProductImprovement;

    public override bool IsSkipVisible => true;

    protected override void OnAccept()
    {
        Finish(true);
    }

    protected override void OnSkip()
    {
        Finish(false);
    }

    private void Finish(bool usageStatistics)
    {
        settings.UsageStatistics = usageStatistics;
        settings.RequiredEula = false;
        stateHolder.State = ExaminingState.Initialize;
    }
}
