/*
 * Backs an examining form: it holds a user name, an optional admin name and password, and a days
 * range, and reports field errors through INotifyDataErrorInfo alongside one free-text
 * ServiceError. Validation checks the name formats first. It then either takes the current
 * credentials, rejecting a locked-out or disabled current user, or authenticates with the admin
 * name and password. Next it creates a domain through the domain provider and looks up the named
 * user, writing the domain and the user into the shared state holder; the command's Completed
 * event later releases that domain. Editing a field clears its related errors, and IsEnabled is
 * re-raised whenever the licence or notification object reports a relevant change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.DomainModel.ActiveDirectory;
using Ellavan.ALE.DomainModel.Security;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.ViewModels.Common;
using System.Windows;
using DomainUserName = Ellavan.ALE.DomainModel.Security.UserName;
using Localization = Ellavan.ALE.Localization;

internal sealed partial class ExaminingViewModel : ViewModelBase, IUserInputViewModel, INotifyDataErrorInfo
{
    //=== FIELDS: ==============================================================

    #region Private fields:

    private readonly IStateHolder _stateHolder;
    private readonly ISettings _settings;
    private readonly IUserManager _userManager;
    private readonly IDomainProvider _domainProvider;
    private readonly ILicenseViewModel _licenseViewModel;
    private readonly INotificationState _notificationState;

    /// <summary>
    /// Holds at most one message per property name; SetError overwrites an existing entry, and
    /// HasErrors is true while any entry remains.
    /// </summary>
    private readonly Dictionary<string, string> _errors;

    private string _adminName;
    private string _adminPassword;
    private string _userName;
    /// <summary>
    /// True selects current-user mode, where the signed-in user's credentials are used and the
    /// admin fields are neither checked nor sent; it starts true.
    /// </summary>
    private bool _examine;
    private bool _validate;
    private string _serviceError;
    /// <summary>
    /// Backing delegate for ErrorsChanged, so that SetError and RemoveError can raise the event
    /// from a local copy.
    /// </summary>
    private EventHandler<DataErrorsChangedEventArgs> _onErrorsChanged;

    #endregion

    //=== EVENTS: ==============================================================

    #region Public events:

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
    {
        add { _onErrorsChanged += value; }
        remove { _onErrorsChanged -= value; }
    }

    #endregion

    //=== PUBLIC: ==============================================================

    #region Public:

    #region Constructors:

    public ExaminingViewModel(IStateHolder stateHolder, ISettings settings, IUserManager userManager,
        IDomainProvider domainProvider, ILicenseViewModel licenseViewModel, INotificationState notificationState)
    {
        _stateHolder = stateHolder;
        _settings = settings;
        _userManager = userManager;
        _domainProvider = domainProvider;
        _licenseViewModel = licenseViewModel;
        _notificationState = notificationState;
        _errors = new Dictionary<string, string>();
        _examine = true;
        _validate = false;
        _serviceError = string.Empty;
        _userName = string.Empty;
        _adminName = string.Empty;
        _adminPassword = string.Empty;

        // Completed releases the domain that validation stored in the state holder.
        stateHolder.ExamineCommand.Startings += OnExaminingStartings;
        stateHolder.ExamineCommand.Completed += OnExaminingCompleted;

        // Both handlers only re-raise IsEnabled, which reads the licence days and the notification
        // flag directly.
        licenseViewModel.PropertyChanged += OnAllDaysRemainingPropertyChanged;
        notificationState.PropertyChanged += OnRemoteUpdateInfoAvailablePropertyChanged;
    }

    #endregion

    #region User input properties:

    public bool IsInputValidating
    {
        get { return _validate; }
        set
        {
            // IsEnabled depends on this flag, so it is re-raised from the change callback.
            SetProperty(ref _validate, value, () => RaisePropertyChanged(_ => IsEnabled), "IsInputValidating");
        }
    }

    public bool IsEnabled
    {
        // Enabled only when not validating, licence days are not zero and no notification is
        // pending; for example, 5 days left with no notification while not validating gives true,
        // but 0 days gives false.
        get { return !_validate && _licenseViewModel.LicenseRemainingDays != 0 && !_notificationState.Notification; }
    }

    public bool IsCurrentExaminer
    {
        get { return _examine; }
        set
        {
            // Switching mode clears the admin field errors and the service message, since they
            // belong to the other mode.
            SetProperty(ref _examine, value, OnChangingIsCurrentExaminer, "IsCurrentExaminer");
        }
    }

    public string ExaminingDaysRange
    {
        get { return _settings.ExaminingDaysRange.ToString(); }
        set
        {
            ushort examiningDaysRange;

            // Input arrives as text from the view; non-numeric text, 0, or anything above 30 (such
            // as "45") throws, while "7" is stored as 7 unless the setting already equals it.
            if (!ushort.TryParse(value, out examiningDaysRange) ||
                examiningDaysRange < 1 ||
                examiningDaysRange > 30)
            {
                throw new AleException(Localization.ExamingRangeError.AsFormat(1, 30));
            }

            // Skipping an unchanged value avoids a redundant settings write and property
            // notification.
            if (_settings.ExaminingDaysRange == examiningDaysRange) return;

            _settings.ExaminingDaysRange = examiningDaysRange;
            RaisePropertyChanged(_ => ExaminingDaysRange);
        }
    }

    public string AdminName
    {
        get { return _adminName; }
        set
        {
            SetProperty(ref _adminName, value, OnChangingInputValues, "AdminName");
        }
    }

    public string AdminPassword
    {
        get { return _adminPassword; }
        set
        {
            SetProperty(ref _adminPassword, value, OnChangingInputValues, "AdminPassword");
        }
    }

    public string UserName
    {
        get { return _userName; }
        set
        {
            SetProperty(ref _userName, value, OnChangingUserName, "UserName");
        }
    }
    public string ServiceError
    {
        get { return _serviceError; }
        private set
        {
            // The callback logs the message only when it is non-empty, so clearing it with an
            // empty string writes nothing to the log.
            SetProperty(ref _serviceError, value, () => { if (!string.IsNullOrEmpty(_serviceError)) Logger.Error(_serviceError); }, "ServiceError");
        }
    }

    #endregion

    #region Exmaining Lockouts

    /// <summary>
    /// Exposes the state holder's command, whose Startings and Completed events this object
    /// handles.
    /// </summary>
    public ICommand ExamineCommand { get { return _stateHolder.ExamineCommand; } }
    #endregion

    #region INotifyDataErrorInfo impementation:

    public bool HasErrors
    {
        get { return _errors.Any(); }
    }

    public IEnumerable GetErrors(string propertyName)
    {
        string error;

        // Returns null rather than an empty sequence for a property without an error; otherwise it
        // returns a one-element array.
        return _errors.TryGetValue(propertyName, out error) ? new[] { error } : null;
    }

    #endregion

    #endregion

    //=== PRIVATE: =============================================================

    #region Private:

    private void OnExaminingCompleted(object sender, EventArgs args)
    {
        // Releases whatever domain the last validation stored; the state holder still references
        // it afterwards.
        _domainProvider.Release(_stateHolder.Domain);
    }

    /// <summary>
    /// Each step returns false on failure after recording a field error or a ServiceError, and true
    /// is returned only when all steps succeed. A ServiceException supplies the message directly,
    /// while any other exception is wrapped with the unhandled-exception text.
    /// </summary>
    private bool PerformValidateAndExamine()
    {
        try
        {
            // The parsed name supplies the domain used for authentication, domain creation and the
            // user lookup.
            var userName = DomainUserName.Parse(UserName);

            Credentials credentials;
            if (!TryAuthenticate(userName.DomainName, out credentials)) return false;

            IDomain domainObject;
            if (!TryCreateDomain(userName.DomainName, credentials, out domainObject))
                return false;

            // The domain is stored before the user lookup, so it remains in the state holder even
            // when that lookup returns false.
            _stateHolder.Domain = domainObject;

            User domainUserAccount;
            if (!TryGetСurrentDomainUser(domainObject, userName, out domainUserAccount))
                return false;

            _stateHolder.User = domainUserAccount;
        }
        catch (ServiceException serviceException)
        {
            ServiceError = serviceException.MakeErrorMessage(Environment.NewLine);
            return false;
        }
        catch (Exception exception)
        {
            ServiceError = new ServiceException(Localization.UnhandledException, exception)
                .MakeErrorMessage(Environment.NewLine);
            return false;
        }

        return true;
    }

    private bool TryAuthenticate(string domain, out Credentials credentials)
    {
        credentials = null;

        try
        {
            // Admin mode authenticates against the user's domain with the admin name and password;
            // an AccountException from it is mapped to admin field errors by HandleError.
            if (!IsCurrentExaminer)
            {
                credentials = _userManager.Authentificate(domain, DomainUserName.Parse(AdminName), AdminPassword);
            }
            else
            {
                var currentCredentials = _userManager.GetCurrentCredentials();

                User currentUser = currentCredentials.User;
                // Locked-out is checked before disabled, so a user who is both gets the locked-out
                // message.
                if (currentUser.IsLockedOut)
                {
                    ServiceError = Localization.CurrentUserIsLockedout;
                    return false;
                }

                if (currentUser.Enabled == false)
                {
                    ServiceError = Localization.CurrentUserIsDisabled;
                    return false;
                }

                credentials = currentCredentials;
            }

        }
        catch (AccountException accountException)
        {
            HandleError(accountException);
            return false;
        }

        return true;
    }

    private bool TryCreateDomain(string domainName, Credentials credentials, out IDomain domain)
    {
        // Returns true on every normal path; failures surface as exceptions that
        // PerformValidateAndExamine catches.
        domain = Utils
            .CreateUsingCastleFactory(() => _domainProvider.GetDomain(domainName, credentials));
        return true;
    }

    private bool TryGetСurrentDomainUser(IDomain domain, DomainUserName name, out User user)
    {
        user = null;
        try
        {
            // An AccountException here is reported against UserName, not the admin fields.
            user = _userManager.GetDomainUser(domain.Context, name);
        }
        catch (AccountException accountException)
        {
            HandleDomainUserError(accountException);

            return false;
        }

        Logger.Debug("Account name=" + user.NTAccount + "IsLockedOut=" + (user.IsLockedOut ? "True" : "False"));
        return true;
    }

    private bool CheckInputNames()
    {
        Logger.Debug("CheckInputNames()");
        // Clearing removes earlier field errors without raising ErrorsChanged for them, so the
        // view hears of errors only through SetError and RemoveError.
        _errors.Clear();

        CheckInputName("UserName", UserName);

        // The admin name is checked only in admin mode, and the password is never format-checked
        // here.
        if (!IsCurrentExaminer) CheckInputName("AdminName", AdminName);
        else
        {
            Logger.Debug("Skip check admin name");
        }

        return !HasErrors;
    }

    private void CheckInputName(string propName, string name)
    {
        Logger.Debug("Check " + propName + " : " + name);
        try
        {
            // Parse is called only for its exceptions: a ServiceException marks a malformed name
            // and an ArgumentException a missing one.
            DomainUserName.Parse(name);
        }
        catch (ServiceException)
        {
            SetError(propName, Localization.InvalidNameFormat);
        }
        catch (ArgumentException)
        {
            SetError(propName, Localization.MissingUserName);
        }
    }

    private void HandleDomainUserError(AccountException accountException)
    {
        var error = (AccountError)accountException.ErrorCode;
        switch (error)
        {
            case AccountError.AccountIsNotExist:
                SetError("UserName", Localization.AccountIsNotExist);
                break;
            default:
                // Any other error code falls back to the general service message, with its parts
                // joined by spaces.
                ServiceError = accountException.MakeErrorMessage(" ");
                break;
        }

        if (accountException.InnerException != null)
            Logger.Debug(accountException.InnerException.ToString());
    }

    private void HandleError(AccountException accountException)
    {
        // Maps authentication failures onto the field the user must correct: a wrong password goes
        // to AdminPassword, and an unknown, locked or disabled account goes to AdminName.
        var error = (AccountError)accountException.ErrorCode;
        switch (error)
        {
            case AccountError.AccountIsNotExist:
                SetError("AdminName", Localization.AccountIsNotExist);
                break;
            case AccountError.PasswordIsNotValid:
                SetError("AdminPassword", Localization.InvalidPassword);
                break;
            case AccountError.AccountIsLockedOut:
                SetError("AdminName", Localization.AdminIsLocked);
                break;
            case AccountError.AccountIsDisabled:
                SetError("AdminName", Localization.AdminIsDisabled);
                break;
            default:
                ServiceError = accountException.MakeErrorMessage(" ");
                break;
        }

        // Inner exceptions go only to the debug log, not into the shown message.
        if (accountException.InnerException != null)
            Logger.Debug(accountException.InnerException.ToString());
    }

    private void SetError(string propName, string error)
    {
        Logger.Error(error);
        // The entry is written immediately, so HasErrors and GetErrors already see it when the
        // dispatched notification runs.
        _errors[propName] = error;
        // The event is raised through DispatchAction, whereas RemoveError raises it directly on
        // the calling thread.
        DispatchAction(() =>
        {
            var handler = _onErrorsChanged;

            if (handler == null) return;

            handler(this, new DataErrorsChangedEventArgs(propName));
        });
    }

    private void RemoveError(string propName)
    {
        // No event is raised when the property had no error, so repeated edits stay quiet.
        if (!_errors.Remove(propName)) return;

        var handler = _onErrorsChanged;

        if (handler == null) return;

        handler(this, new DataErrorsChangedEventArgs(propName));
    }

    //=== EVENT HANDLERS: ======================================================

    #region Event handlers:

    private void OnAllDaysRemainingPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only a change of LicenseRemainingDays reaches IsEnabled; other licence property changes are
        // ignored.
        if (args.PropertyName == Reflector<ILicenseViewModel>.Name(_ => _.LicenseRemainingDays))
            RaisePropertyChanged(_ => IsEnabled);
    }


    private void OnRemoteUpdateInfoAvailablePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Mirrors the licence handler for the notification flag, the third input to IsEnabled.
        if (args.PropertyName == Reflector<INotificationState>.Name(_ => _.Notification))
            RaisePropertyChanged(_ => IsEnabled);
    }

    private void OnChangingIsCurrentExaminer()
    {
        // Keys come from Reflector and match the literal names that HandleError passes to
        // SetError.
        RemoveError(Reflector<ExaminingViewModel>.Name(_ => _.AdminName));
        RemoveError(Reflector<ExaminingViewModel>.Name(_ => _.AdminPassword));
        ServiceError = string.Empty;
    }

    private void OnChangingInputValues()
    {
        // Editing either admin field clears errors on both, since a failed authentication may have
        // flagged either one.
        RemoveError(Reflector<ExaminingViewModel>.Name(_ => _.AdminName));
        RemoveError(Reflector<ExaminingViewModel>.Name(_ => _.AdminPassword));
        ServiceError = string.Empty;
    }

    private void OnChangingUserName()
    {
        // Only the UserName error is cleared; admin field errors stay until an admin field or the
        // mode changes.
        RemoveError(Reflector<ExaminingViewModel>.Name(_ => _.UserName));
        ServiceError = string.Empty;
    }

    #endregion

    #endregion
}
