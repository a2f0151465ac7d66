using System.Windows.Input;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;

internal sealed class BannerViewModel : ViewModelBase
{
    readonly IAccountState _accountState;
    bool _showBanner;
    readonly ICommand _hideBannerCommand;

    public BannerViewModel(IUserInteraction userInteraction, IAccountState accountState)
    {
        _accountState = accountState;
        _showBanner = true;
        _hideBannerCommand = new RelayCommand(HideBanner);
    }

    public bool ShowBanner
    {
        // Visible only while not dismissed and the account state reports the licence as
        // activated; dismissing never overrides that check.
        get { return _showBanner && _accountState.IsActivated(); }
        set { SetProperty(ref _showBanner, value, nameof(ShowBanner)); }
    }

    public ICommand HideBannerCommand
    {
        get { return _hideBannerCommand; }
    }

    void HideBanner()
    {
        // Goes through the setter so change notification is raised for the bound view.
        ShowBanner = false;
    }
}
