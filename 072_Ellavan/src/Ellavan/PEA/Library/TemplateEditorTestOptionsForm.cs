using System.Windows.Forms;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Asks the template editor's test for the account to test with and where the result goes: a
    /// web page, a mail, or both.
    /// </summary>
    public class TemplateEditorTestOptionsForm : Form
    {
        public TextBox tbAccName;
        public CheckBox cbWeb;
        public CheckBox cbMail;

        public TemplateEditorTestOptionsForm(bool mailChecked)
        {
            Text = "Test Template";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(320, 130);

            var label = new Label { Text = "Account name:", Left = 10, Top = 14, Width = 90 };
            tbAccName = new TextBox { Left = 105, Top = 10, Width = 200 };
            cbWeb = new CheckBox { Text = "Show in a web page", Left = 10, Top = 40, Width = 290, Checked = !mailChecked };
            cbMail = new CheckBox { Text = "Send by mail", Left = 10, Top = 64, Width = 290, Checked = mailChecked };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 150, Top = 95 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 230, Top = 95 };
            Controls.AddRange(new Control[] { label, tbAccName, cbWeb, cbMail, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
