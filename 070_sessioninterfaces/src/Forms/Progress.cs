using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces.Forms
{
    /// <summary>
    /// What DirectoryCopier does with its items.
    /// </summary>
    public enum Mode
    {
        Copy,
        Move
    }

    /// <summary>
    /// A source and a target name handed from the worker to the progress display.
    /// </summary>
    internal sealed class NamePair
    {
        private string first;
        private string second;

        public NamePair(string first, string second)
        {
            this.first = first;
            this.second = second;
        }

        public string GetFirst()
        {
            return first;
        }

        public string GetSecond()
        {
            return second;
        }
    }

    /// <summary>
    /// A dialog with a progress bar and a Cancel button; derived forms add their own labels
    /// above the bar and do the work. Cancel is raised when the button is pressed.
    /// </summary>
    public class Progress : Form
    {
        private ProgressBar progressBar;
        private Button btnCancel;

        public event CancelEventHandler Cancel;

        public Progress()
        {
            this.progressBar = new ProgressBar();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.progressBar.Location = new System.Drawing.Point(12, 80);
            this.progressBar.Size = new System.Drawing.Size(306, 18);
            this.progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

            this.btnCancel.Location = new System.Drawing.Point(243, 106);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnCancel);
            this.ResumeLayout(false);
        }

        public int Minimum
        {
            get { return progressBar.Minimum; }
            set { progressBar.Minimum = value; }
        }

        public int Maximum
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        public ProgressBarStyle Style
        {
            get { return progressBar.Style; }
            set { progressBar.Style = value; }
        }

        public int ProgressBarValue
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            if (Cancel != null)
                Cancel(this, new CancelEventArgs());
        }
    }
}
