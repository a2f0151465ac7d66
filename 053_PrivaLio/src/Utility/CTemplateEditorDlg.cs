using System;
using System.IO;
using System.Windows.Forms;

namespace PrivaLio.Utility
{
    /// <summary>
    /// Edits a report template file: the file's text in a box, saved back on OK.
    /// </summary>
    public class CTemplateEditorDlg : Form
    {
        private readonly string _fileName;
        private readonly TextBox _text;

        public CTemplateEditorDlg(string fileName)
        {
            _fileName = fileName;
            Text = Path.GetFileName(fileName);
            Width = 640;
            Height = 480;

            _text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, AcceptsReturn = true, AcceptsTab = true, Text = File.ReadAllText(fileName) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_text);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) => File.WriteAllText(_fileName, _text.Text);
        }
    }
}
