/*
 * Tracks whether a newer application version exists and exposes a notification flag and text for
 * binding. At construction, a version stored in settings is compared with the running version.
 * Only when that stored version is not newer does a timer start the remote check. The check
 * retries up to three times, saves a newer version back to settings and shows the notification.
 * HideNotificationCommand clears the flag, and Dispose stops the timer if it is still running.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Ellavan.ALE;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using Settings = Ellavan.ALE.Infrastructure.API.Application.ISettings;

internal sealed class UpdateNotificationViewModel : ViewModelBase, INotificationState, IDisposable
{
    private readonly ITimer timer;
    private readonly IVersionProvider updateNotifier;
    private readonly IEnvironment environment;
    private readonly Settings settings;
    private bool notification;
    private string notificationText;
    private readonly ICommand hideNotificationCommand;

    public UpdateNotificationViewModel(ITimer injectedTimer, IVersionProvider injectedUpdateNotifier, IEnvironment injectedEnvironment, Settings settings, IUserInteraction injectedUserInteraction)
    {
        this.timer = injectedTimer;
        this.updateNotifier = injectedUpdateNotifier;
        this.environment = injectedEnvironment;
        this.settings = settings;

        Version updateVersion;
        // An empty or unparsable stored version counts as no update. For example, a stored "2.1"
        // against a running 2.0 shows the notification immediately, and the timer is never
        // started.
        if (Version.TryParse(settings.UpdateVersion, out updateVersion) && updateVersion > injectedEnvironment.AleVersion)
        {
            this.notification = true;
            ShowNewVersionNotificationText(updateVersion);
        }
        else
        {
            this.notification = false;
            this.notificationText = string.Empty;

            // The timer calls Update with a cancellation token; Update stops the timer itself once
            // it has finished.
            this.timer.Start(Update, 5.0, -1.0);
        }

        this.hideNotificationCommand = new RelayCommand(HideNotification);
    }

    public ICommand HideNotificationCommand
    {
        get { return this.hideNotificationCommand; }
    }

    public bool Notification
    {
        get { return this.notification; }
        private set { SetProperty(ref this.notification, value); }
    }

    public string NotificationText
    {
        get { return this.notificationText; }
        private set { SetProperty(ref this.notificationText, value); }
    }

    public void Dispose()
    {
        try
        {
            // Both the IsStarted check and the catch keep Dispose from failing on a timer that is
            // not running; an InvalidOperationException from Stop is ignored.
            if (this.timer.IsStarted)
            {
                this.timer.Stop();
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    private void Update(CancellationToken cancellationToken)
    {
        // Each AleException counts as one try; after the third, the error is logged at debug level
        // and the loop ends. Any other exception, including the OperationCanceledException thrown
        // for a cancelled token, propagates out of Update before StopAsync is reached.
        const int RetryCount = 3;
        int tryNumber = 0;
        while (true)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                Version nextVersion = this.updateNotifier.GetVersion();
                if (nextVersion > this.environment.AleVersion)
                {
                    // Saving the newer version lets the next start show the notification straight
                    // from settings, without a network check.
                    this.settings.UpdateVersion = nextVersion.ToString();
                    ShowNewVersionNotificationText(nextVersion);

                    this.Notification = true;
                }
            }
            catch (AleException ex)
            {
                if (++tryNumber != RetryCount) continue;

                Logger.Debug(ex.MakeErrorMessage("Error during notification update"));
            }

            // Reached after a successful check, whether or not a newer version was found, so each
            // timer start performs at most one successful check.
            break;
        }

        // Stopping the timer from its own callback keeps the check from repeating; the returned
        // task is not awaited.
        this.timer.StopAsync();
    }

    private void ShowNewVersionNotificationText(Version version)
    {
        // Only the log entry contains the version number; the text shown to the user is the fixed
        // localized NotificationText.
        Logger.Info(Localization.UpdateVersionNotification.AsFormat(version));
        this.NotificationText = Localization.NotificationText;
    }

    private void HideNotification()
    {
        this.Notification = false;
    }
}
