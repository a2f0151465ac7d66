using System.Windows.Forms;
using Ellavan.PEA.Library;
using Ellavan.PEA.Library.License;

/// <summary>
/// Tells why the tasks cannot be edited: the licence is unavailable, freeware or expired.
/// </summary>
public sealed class LicenseForm : Form
{
    public LicenseForm(ILicenseManager licenseManager)
    {
        Text = Program.RootRegKeyName;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        AutoSize = true;

        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        Controls.Add(new Label
        {
            AutoSize = true,
            Dock = DockStyle.Fill,
            Padding = new Padding(12),
            Text = licenseManager.IsUnavailable ? "No license is available."
                : licenseManager.IsFreeware ? "The free version does not schedule notifications."
                : licenseManager.IsEvaluation ? "The trial license has expired." : "The license has expired."
        });
        Controls.Add(ok);
        AcceptButton = ok;
    }
}
