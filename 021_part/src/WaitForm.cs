/*
 * Replaces the wait dialog's message text; call it from the UI thread.
 */
using System.Windows.Forms;

public sealed partial class WaitForm : Form
{
    public void SetMessage(string message)
    {
        labelMessage.Text = message;
    }
}
