/*
 * Implements user interaction for WPF: links go through Process.Start, file choice through
 * OpenFileDialog, and questions and warnings through a modal RichMessageBox. Message boxes are
 * shown on the dispatcher thread even when requested from another thread. IsOpened is true while a
 * box is on screen.
 */
using System.Diagnostics;
using System.Windows;
using System.Runtime.CompilerServices;
using Castle.Windsor;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.Infrastructure.API;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Infrastructure.API.Extensions;

internal sealed class WpfUserInteraction : ViewModelBase, IUserInteraction
{

    private bool isOpened;

    public bool IsOpened
    {
        get { return isOpened; }
        private set { SetProperty(ref isOpened, value); }
    }

    public void GoToLink(string link)
    {
        Process.Start(link);
    }

    /// <summary>
    /// Returns true with the chosen path only when the dialog reports success. Cancelling or
    /// closing it returns false and leaves fileName empty.
    /// </summary>
    public bool ChooseFile(string filter, out string fileName)
    {
        bool value = true;
        fileName = string.Empty;

        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = filter
        };



        // ShowDialog returns a nullable bool, so a null result counts as false here.
        if (dialog.ShowDialog() == value)
        {
            fileName = dialog.FileName;
            return true;
        }

        return false;
    }

    public bool AskQuestion(string message)
    {
        return ShowMessageBox(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
    }

    public void ShowWarning(string message)
    {
        ShowMessageBox(message, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private bool ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage image)
    {
        bool result = false;

        // Dispatcher.Invoke blocks the calling thread until the user closes the box, so result is
        // assigned before it is returned.
        if (Application.Current.Dispatcher.CheckAccess())
        {
            result = ShowMessageBoxImpl(message, button, image);
        }
        else
        {
            Application.Current.Dispatcher.Invoke(() => result = ShowMessageBoxImpl(message, button, image));
        }

        return result;
    }

    private bool ShowMessageBoxImpl(string message, MessageBoxButton button, MessageBoxImage image)
    {
        Ellavan.ALE.Views.Controls.RichMessageBox msgBox = new Ellavan.ALE.Views.Controls.RichMessageBox
        {
            Text = message,
            Button = button,
            Indicator = image,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        var owner = Application.Current.MainWindow;

        // An owner is set only when the main window is visible, because WPF rejects an owner that
        // has not been shown. Without an owner the box simply centers without a parent.
        if (Application.Current.MainWindow != msgBox)
        {
            if (owner.IsVisible)
            {
                msgBox.Owner = owner;
            }
        }

        this.IsOpened = true;
        try
        {
            // Only an explicit true from ShowDialog counts as a positive answer.
            var isOk = msgBox.ShowDialog() == true;
            return isOk;
        }
        finally
        {
            // Cleared in finally so IsOpened cannot stay true if ShowDialog throws.
            this.IsOpened = false;
        }

    }


}
