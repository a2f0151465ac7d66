/*
 * Works out the licence state for display: remaining days and a localized summary, both read from
 * the IAccountState. Construction runs IsLicenseValid once, so the properties are filled before
 * anything binds. Later refreshes come only through UpdateLicenseCommand. LicenseException from
 * the account state is logged and turned into a message, not thrown to the caller.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Extensions;

internal sealed class LicenseViewModel : ViewModelBase, ILicenseViewModel
{

    private readonly IUserInteraction userIneraction;

    private readonly IAccountState licnseManager;

    private int licenseRemainingDays;

    private string licenseRemainingDaysString;

    private readonly ICommand updateLicenseCommand;

    public LicenseViewModel(IUserInteraction userIneraction, IAccountState licnseManager)
    {
        // The account state must be assigned before IsLicenseValid runs, because SetLicenseInfo
        // reads it. The user interaction can come later, since only the update command uses it.
        this.licnseManager = licnseManager;
        licenseRemainingDaysString = string.Empty;
        IsLicenseValid();
        this.userIneraction = userIneraction;
        updateLicenseCommand = new RelayCommand(UpdateLicenseImpl);
    }

    public ICommand UpdateLicenseCommand
    {
        get { return updateLicenseCommand; }
    }

    public int LicenseRemainingDays
    {
        get { return licenseRemainingDays; }
        set { SetProperty(ref licenseRemainingDays, value); }
    }

    public string LicenseInfo
    {
        get { return licenseRemainingDaysString; }
        set { SetProperty(ref licenseRemainingDaysString, value); }
    }



    /// <summary>
    /// Returns true only when SetLicenseInfo leaves a nonzero day count. On a LicenseException it
    /// shows the exception message as LicenseInfo and forces the count to 0, so it returns false.
    /// </summary>
    public bool IsLicenseValid()
    {
        try
        {
            SetLicenseInfo();

            if (LicenseRemainingDays != 0)
                return true;
        }
        catch (LicenseException e)
        {
            Logger.Error(e.Message);
            Logger.Debug(e.ToString());
            this.LicenseInfo = e.Message;
            LicenseRemainingDays = 0;
        }
        return false;
    }

    private void SetLicenseInfo()
    {
        // GetFailureCount is used as the number of remaining days. For 5 it gives the plural form
        // of Day and a trial or licence subtitle formatted with 5. For 0 or less the count becomes
        // 0 and an expired text is shown.
        var remainingDays = licnseManager.GetFailureCount();
        var isTrial = licnseManager.IsTrial();
        if (remainingDays > 0)
        {
            var day = Localization.Day.MakePluralIfRequired(remainingDays);
            LicenseInfo = isTrial
                ? Localization.SubTitleTrial.AsFormat(remainingDays, day)
                : Localization.SubTitleLicense.AsFormat(remainingDays, day);
            this.LicenseRemainingDays = remainingDays;
        }
        else
        {
            this.LicenseRemainingDays = 0;
            LicenseInfo = isTrial
                ? Localization.TrialVersionExpired
                : Localization.LicenseIsExpired;
        }
    }

    private void UpdateLicenseImpl()
    {
        try
        {
            // Nothing is refreshed unless the account reports being suspended. An exception here
            // is shown to the user as a warning, and LicenseRemainingDays keeps its previous
            // value.
            if (!licnseManager.IsSuspended())
                return;

            SetLicenseInfo();
        }
        catch (LicenseException e)
        {
            userIneraction.ShowWarning(e.Message);
            Logger.Error(e.Message);
            Logger.Debug(e.ToString());
        }
    }
}
