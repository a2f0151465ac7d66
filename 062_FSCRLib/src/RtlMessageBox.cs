/*
 * Shows a standard message box and adds the right-align and RTL-reading options when the owner
 * control, or the current UI culture if the owner is not a Control, reads right to left.
 */
using System.Globalization;
using System.Windows.Forms;

namespace FSCRLib
{
    public static class RtlMessageBox
    {
        public static DialogResult Show(
            IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            if (IsRightToLeft(owner))
                options |= (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);

            return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
        }

        /// <summary>
        /// A null owner fails the Control test, so the current UI culture decides.
        /// </summary>
        private static bool IsRightToLeft(IWin32Window window)
        {
            // Try to get RighToLeft property to separate control
            if (window is Control owner)
                return owner.RightToLeft == RightToLeft.Yes;

            // Try to get the default value
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
