using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// The licence dialog of LicenseHelper: go on with the evaluation while trial days remain, or
    /// enter a licence (company name, count and code). sl tells that the user pressed OK, sn that
    /// the evaluation was chosen, and so, sp and sq hold the entered licence. Whether a code is
    /// valid is for LicenseHelper.CheckLicenseCode to say.
    /// </summary>
    public class bs : Form
    {
        public bool sl;
        public bool sn;
        public string so = string.Empty;
        public string sp = string.Empty;
        public string sq = string.Empty;

        private readonly RadioButton evaluationRadio = new RadioButton();
        private readonly RadioButton licenseRadio = new RadioButton();
        private readonly TextBox companyText = new TextBox();
        private readonly TextBox countText = new TextBox();
        private readonly TextBox codeText = new TextBox();

        /// <summary>
        /// For an evaluation that has run trialElapsed.
        /// </summary>
        public bs(string productName, TimeSpan trialElapsed)
        {
            int daysLeft = LicenseHelper.m_TrialDays - trialElapsed.Days;
            Build(productName, daysLeft);
        }

        /// <summary>
        /// For a licence already entered, shown in the boxes.
        /// </summary>
        public bs(LicenseHelper licenseHelper)
        {
            Build(licenseHelper.productname, 0);
            companyText.Text = licenseHelper.licenseName;
            countText.Text = licenseHelper.licenseCount;
            codeText.Text = licenseHelper.licenseCode;
        }

        private void Build(string productName, int daysLeft)
        {
            Text = productName;
            evaluationRadio.Text = string.Format("Continue the evaluation ({0} days left)", daysLeft < 0 ? 0 : daysLeft);
            evaluationRadio.SetBounds(12, 12, 360, 20);
            evaluationRadio.Enabled = daysLeft > 0;
            evaluationRadio.Checked = daysLeft > 0;
            licenseRadio.Text = "Enter a licence";
            licenseRadio.SetBounds(12, 36, 360, 20);
            licenseRadio.Checked = daysLeft <= 0;

            Label companyLabel = new Label();
            companyLabel.Text = "Company name:";
            companyLabel.SetBounds(30, 65, 110, 20);
            companyText.SetBounds(145, 62, 227, 20);
            Label countLabel = new Label();
            countLabel.Text = "Licence count:";
            countLabel.SetBounds(30, 92, 110, 20);
            countText.SetBounds(145, 89, 227, 20);
            Label codeLabel = new Label();
            codeLabel.Text = "Licence code:";
            codeLabel.SetBounds(30, 119, 110, 20);
            codeText.SetBounds(145, 116, 227, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(216, 150, 75, 23);
            ok.Click += OkClick;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(297, 150, 75, 23);

            Controls.AddRange(new Control[] { evaluationRadio, licenseRadio, companyLabel, companyText, countLabel, countText, codeLabel, codeText, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(384, 185);
        }

        private void OkClick(object sender, EventArgs e)
        {
            sl = true;
            sn = evaluationRadio.Enabled && evaluationRadio.Checked;
            so = companyText.Text.Trim();
            sp = countText.Text.Trim();
            sq = codeText.Text.Trim();
            DialogResult = DialogResult.OK;
        }
    }
}
