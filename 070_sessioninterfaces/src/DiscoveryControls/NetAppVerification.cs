using System.Drawing;
using System.Windows.Forms;
using sessioninterfaces.ComputerCollectionTypes;

namespace sessioninterfaces.DiscoveryControls
{
    /// <summary>
    /// Checks a NetApp filer's settings with the data processing account and reports the
    /// problems found.
    /// </summary>
    public interface INetAppVerifier
    {
        NetAppReport VerifyNetApp(NetAppFileServerSource src, NetAppDataProcessingAccount dpa);
    }

    /// <summary>
    /// The account the product processes a filer's data with.
    /// </summary>
    public class NetAppDataProcessingAccount
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Nothing calls through this contract of the source settings controls, so it carries no
    /// members.
    /// </summary>
    public interface ISharedObjectSourceUserControl
    {
    }

    /// <summary>
    /// The member names ConnectionItem shows and keeps in a combo box.
    /// </summary>
    internal static class CBK
    {
        internal const string Value = "Value";
        internal const string ValueLabel = "Display";
    }

    /// <summary>
    /// Runs the verifier when shown and lists the problems of its report with their icons.
    /// </summary>
    public class VerifyNetAppForm : Form
    {
        private NetAppFileServerSource source;
        private INetAppVerifier verifier;
        private NetAppDataProcessingAccount account;
        private ListView lvProblems;
        private Button btnClose;

        public VerifyNetAppForm(NetAppFileServerSource source, INetAppVerifier verifier, NetAppDataProcessingAccount account)
        {
            this.source = source;
            this.verifier = verifier;
            this.account = account;
            InitializeComponent();
        }

        private void VerifyNetAppForm_Shown(object sender, System.EventArgs e)
        {
            if (verifier == null)
                return;
            Cursor = Cursors.WaitCursor;
            try
            {
                NetAppReport report = verifier.VerifyNetApp(source, account);
                foreach (NetAppReportItem item in report.ProblemList)
                    lvProblems.Items.Add(new ListViewItem(item.Text, item.Icon.ToString()));
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void InitializeComponent()
        {
            this.lvProblems = new ListView();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.lvProblems.Location = new Point(12, 12);
            this.lvProblems.Size = new Size(400, 200);
            this.lvProblems.View = View.List;
            this.lvProblems.SmallImageList = new ImageList();
            this.lvProblems.SmallImageList.Images.Add(MessageBoxIcon.Error.ToString(), SystemIcons.Error);
            this.lvProblems.SmallImageList.Images.Add(MessageBoxIcon.Warning.ToString(), SystemIcons.Warning);
            this.lvProblems.SmallImageList.Images.Add(MessageBoxIcon.Information.ToString(), SystemIcons.Information);

            this.btnClose.Location = new Point(337, 222);
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";
            this.btnClose.DialogResult = DialogResult.OK;

            this.ClientSize = new Size(424, 257);
            this.Controls.Add(this.lvProblems);
            this.Controls.Add(this.btnClose);
            this.AcceptButton = this.btnClose;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "NetApp";
            this.Shown += new System.EventHandler(this.VerifyNetAppForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
