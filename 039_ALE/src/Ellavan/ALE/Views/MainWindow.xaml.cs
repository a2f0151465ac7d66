using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ellavan.ALE.ViewModels.Common;

namespace Ellavan.ALE.Views
{
    /// <summary>
    /// Shows the page of the state holder's state, binds the input control's fields to the input
    /// view model, and closes only when the state holder says so.
    /// </summary>
    internal partial class MainWindow : Window
    {
        private readonly IStateHolder stateHolder;

        public MainWindow(IMainShellContext shellContext)
        {
            InitializeComponent();
            DataContext = shellContext;
            stateHolder = (IStateHolder)shellContext.StateHolder;

            UserInput.UserNameBox.SetBinding(TextBox.TextProperty, new Binding("UserName") { ValidatesOnNotifyDataErrors = true });
            UserInput.CurrentExaminerRadio.SetBinding(RadioButton.IsCheckedProperty, "IsCurrentExaminer");
            UserInput.AdminNameBox.SetBinding(TextBox.TextProperty, new Binding("AdminName") { ValidatesOnNotifyDataErrors = true });
            UserInput.ExaminingDaysRangeBox.SetBinding(TextBox.TextProperty, new Binding("ExaminingDaysRange") { ValidatesOnExceptions = true });
            UserInput.AdminPasswordBox.PasswordChanged += (s, e) => ((IUserInputViewModel)shellContext.UserInput).AdminPassword = UserInput.AdminPasswordBox.Password;

            ((INotifyPropertyChanged)stateHolder).PropertyChanged += OnStateHolderChanged;
            ShowPage();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The state holder decides: a running examination is asked about and cancelled first.
            if (!stateHolder.CloseRequired)
            {
                e.Cancel = true;
                if (stateHolder.ClosingCommand.CanExecute(null))
                    stateHolder.ClosingCommand.Execute(null);
            }

            base.OnClosing(e);
        }

        private void OnStateHolderChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (e.PropertyName == nameof(IStateHolder.State))
                    ShowPage();
                else if (e.PropertyName == nameof(IStateHolder.CloseRequired) && stateHolder.CloseRequired)
                    Close();
            });
        }

        private void ShowPage()
        {
            var state = stateHolder.State;
            MainEulaPage.Visibility = Visible(state == ExaminingState.MainEula);
            UsageStatisticsEulaPage.Visibility = Visible(state == ExaminingState.UsageStatisticsEula);
            InputPage.Visibility = Visible(state == ExaminingState.Initialize);
            ProgressPage.Visibility = Visible(state == ExaminingState.InProgress);
            CompletedPage.Visibility = Visible(state == ExaminingState.Completed);
            SettingsPage.Visibility = Visible(state == ExaminingState.Settings);
        }

        private static Visibility Visible(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
