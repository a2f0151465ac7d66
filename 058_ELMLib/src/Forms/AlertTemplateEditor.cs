using System.Windows.Forms;

namespace ELMLib.Forms
{
    /// <summary>
    /// Edits an alert rule's custom e-mail template: its subject and body (the words of
    /// CustomAlertTemplateAvalibleWords as %Word%).
    /// </summary>
    public class AlertTemplateEditor : Form
    {
        private readonly TextBox subjectBox = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox bodyBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both };

        public AlertTemplateEditor()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(bodyBox);
            Controls.Add(subjectBox);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            Width = 500;
            Height = 400;
        }

        public string TemplateSubject
        {
            get { return subjectBox.Text; }
            set { subjectBox.Text = value; }
        }

        public string TemplateBody
        {
            get { return bodyBox.Text; }
            set { bodyBox.Text = value; }
        }
    }
}
