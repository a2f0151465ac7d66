using System.Drawing;
using System.Windows.Forms;

/// <summary>Shows one changed property in full: its name, what the value is, and its old and new value.</summary>
public sealed class DetailsDialog : Form
{
    public DetailsDialog(string propertyName, string valueLabel, string oldValue, string newValue)
    {
        Text = propertyName;
        ClientSize = new Size(480, 320);
        StartPosition = FormStartPosition.Manual;
        var text = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill,
            Text = valueLabel + "\r\n\r\n" + oldValue + "\r\n\r\n" + newValue
        };
        var close = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        Controls.Add(text);
        Controls.Add(close);
        AcceptButton = close;
    }
}
