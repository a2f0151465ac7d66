/*
 * Declares a bindable license view model with remaining days, info text, an update command and a
 * validity check.
 */
using System.ComponentModel;
using System.Windows.Input;

internal interface ILicenseViewModel : INotifyPropertyChanged
{
    ICommand UpdateLicenseCommand { get; }
    int LicenseRemainingDays { get; }
    string LicenseInfo { get; }
    bool IsLicenseValid();

}
