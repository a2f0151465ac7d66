using System.Windows;

namespace Ellavan.ALE.Views.Controls
{
    /// <summary>
    /// A message box the program styles itself: Text, the buttons of Button (OK, or Yes/No...)
    /// and the Indicator image; ShowDialog gives true for OK or Yes.
    /// </summary>
    internal partial class RichMessageBox : Window
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(RichMessageBox), new PropertyMetadata(string.Empty));

        public RichMessageBox()
        {
            InitializeComponent();
            Title = Localization.MainWindowTitle;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public MessageBoxButton Button { get; set; }

        public MessageBoxImage Indicator { get; set; }

        protected override void OnContentRendered(System.EventArgs e)
        {
            base.OnContentRendered(e);
            var yesNo = Button == MessageBoxButton.YesNo || Button == MessageBoxButton.YesNoCancel;
            OkButton.Content = yesNo ? Localization.YesButtonName : Localization.OkButtonName;
            CancelButton.Content = Localization.NoButtonName;
            CancelButton.Visibility = Button == MessageBoxButton.OK ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
