/*
 * Code-behind for the user input control. Its focus handler selects all text in a TextBox or
 * PasswordBox when keyboard focus arrives while Tab is held down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
namespace Ellavan.ALE.Views
{
    public partial class UserInputControl : UserControl
    {
        public UserInputControl()
        {
            InitializeComponent();
        }
        private void OnGotKeyboardFocus(object @object, KeyboardFocusChangedEventArgs @event)
        {
            // Selection happens only on focus moves made with Tab, so focusing a field any other
            // way leaves its text unselected.
            if (@event.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                var tb1 = @object as TextBox;
                if ((tb1 != null))
                {
                    tb1.SelectAll();
                    return;
                }
                var pb1 = @object as PasswordBox;
                if ((pb1 != null))
                {
                    pb1.SelectAll();
                }
            }
        }
    }
}
