using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// Asks for one user name and password.
    /// </summary>
    public class CredentialFormOnePass : Form
    {
        public TextBox ctrlUserName;
        public TextBox ctrlPasswd;
        private readonly Label bottomLabel;
        private readonly Label warningLabel;

        public CredentialFormOnePass(string userName, string password)
        {
            Label userLabel = new Label();
            userLabel.Text = "User name (domain\\user):";
            userLabel.SetBounds(12, 15, 150, 20);
            ctrlUserName = new TextBox();
            ctrlUserName.SetBounds(165, 12, 200, 20);
            ctrlUserName.Text = userName;

            Label passwordLabel = new Label();
            passwordLabel.Text = "Password:";
            passwordLabel.SetBounds(12, 45, 150, 20);
            ctrlPasswd = new TextBox();
            ctrlPasswd.SetBounds(165, 42, 200, 20);
            ctrlPasswd.UseSystemPasswordChar = true;
            ctrlPasswd.Text = password;

            warningLabel = new Label();
            warningLabel.Text = "The user name or password is incorrect.";
            warningLabel.SetBounds(12, 72, 353, 20);
            warningLabel.ForeColor = Color.Red;
            warningLabel.Visible = false;

            bottomLabel = new Label();
            bottomLabel.Text = "The account needs the rights to do this.";
            bottomLabel.SetBounds(12, 95, 353, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(209, 122, 75, 23);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(290, 122, 75, 23);

            Controls.AddRange(new Control[] { userLabel, ctrlUserName, passwordLabel, ctrlPasswd, warningLabel, bottomLabel, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(377, 157);
        }

        /// <summary>
        /// Whether the hint under the boxes is shown.
        /// </summary>
        public bool BtmLabel
        {
            get { return bottomLabel.Visible; }
            set { bottomLabel.Visible = value; }
        }

        /// <summary>
        /// Whether the form says that the last credentials were wrong.
        /// </summary>
        public bool WarnAboutWrongCreds
        {
            get { return warningLabel.Visible; }
            set { warningLabel.Visible = value; }
        }
    }
}
