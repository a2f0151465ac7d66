using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.EndConfigurationHelpInfo
{
    /// <summary>
    /// Tells the user what happens after the configuration ends: which task runs, on what, when the
    /// first report comes, and what it looks like; with a "Do not show again" box.
    /// </summary>
    public class InfoDialog : Form
    {
        private readonly CheckBox checkDoNotShow;

        public InfoDialog(HelpDialogType dialogType, DialogResources resources)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.FlowDirection = FlowDirection.TopDown;
            panel.AutoScroll = true;
            panel.WrapContents = false;

            Label text = new Label();
            text.AutoSize = true;
            text.MaximumSize = new Size(460, 0);
            text.Text = string.Format("Task \"{0}\" will audit {1} ({2}). The first report comes in about {3} hours.",
                resources.TaskName, resources.PlatformName, resources.ManagedObjectType, resources.HoursBeforeReport)
                + "\r\n\r\n" + resources.SampleChanges + "\r\n\r\n" + resources.MoreInfo;
            panel.Controls.Add(text);

            foreach (Image image in new Image[] { resources.TaskScheduler, resources.RunButton, resources.FirstEmail })
            {
                if (image != null)
                {
                    PictureBox picture = new PictureBox();
                    picture.Image = image;
                    picture.SizeMode = PictureBoxSizeMode.AutoSize;
                    panel.Controls.Add(picture);
                }
            }

            checkDoNotShow = new CheckBox();
            checkDoNotShow.AutoSize = true;
            checkDoNotShow.Text = "Do not show this again";
            panel.Controls.Add(checkDoNotShow);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            panel.Controls.Add(ok);

            this.Controls.Add(panel);
            this.AcceptButton = ok;
            this.ClientSize = new Size(500, 400);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public bool IsDoNotShowSelected
        {
            get { return checkDoNotShow.Checked; }
        }
    }
}
