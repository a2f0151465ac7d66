/*
 * Dialog that edits the notification settings held by a CTaskInfo: an address property name, a
 * provider name, a single-or-multiple notification mode and four day intervals. The constructor
 * copies the task's values into the controls. The mode radio button enables either the
 * single-notification controls or the three staged ones. Each template button and OK first run
 * VfieldsValue, which checks the inputs and writes them back into the same CTaskInfo object. A
 * template button then opens PenTemplateEditor on one of the task's four UserSmsReportTemplates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ellavan.PEA.Library
{
    public class CustomizeTextTemplatesForUserNotificationsForm : Form
    {
        /// <summary>
        /// Set from the constructor's ifv argument; when false, every template button shows a
        /// warning instead of opening the editor.
        /// </summary>
        private readonly bool m_available;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Interval for the single-notification mode, stored at index 0 of NSmsDayExpPeriodNotify.
        /// </summary>
        public CNumericTextBox ebExpDayIntervalOwners;

        public string[] Fails = new string[0];

        private Button btnDay3TemplateEdit;

        private System.Windows.Forms.Label lblLogonName1;

        private PrivaLio.Controls.HelpIcon helpExchangeServer;

        public CNumericTextBox cntbThirdInterval;

        private System.Windows.Forms.Label lblFiveDays;

        private Button btnDay2TemplateEdit;

        private System.Windows.Forms.Label lblTwolDays;

        public CNumericTextBox cntbSecondInterval;

        private System.Windows.Forms.Label lblOneDay;

        private Button btnDay1TemplateEdit;

        private RadioButton rBtnMulty;

        private Label lblQuantity;

        public CNumericTextBox cntbFirstInterval;

        public RadioButton rBtnOneNotify;

        private Button btnNotifTempEdit;

        private Label lblSmsProvider;

        private Label lblSmsPropertie;

        public TextBox tbProviderName;

        public TextBox tbPropertyName;

        private Label label1;

        private Label YourEmailForTest;

        private Button btnCancel;

        private Button btnOK;

        /// <summary>
        /// The constructor replaces the default instance with its argument, so every later write in
        /// this form changes the caller's CTaskInfo.
        /// </summary>
        private readonly CTaskInfo m_taskInfo = CTaskInfo.GetDefault();

        public CustomizeTextTemplatesForUserNotificationsForm(CTaskInfo ti, bool ifv)
        {
            m_available = ifv;
            InitializeComponent();
            
            // Replaces the empty tooltip that InitializeComponent sets with a resource string.
            helpExchangeServer.ToolTipText = ResourceStringLoader.GetString(1030556424);

            m_taskInfo = ti;
            // Empty strings on the task leave the text loaded from the form's resources in place.
            if (!string.IsNullOrEmpty(ti.StrPropertyForEmailAdress))
            {
                tbPropertyName.Text = ti.StrPropertyForEmailAdress;
            }

            if (!string.IsNullOrEmpty(ti.StrProvider))
            {
                tbProviderName.Text = ti.StrProvider;
            }

            // Changing these raises CheckedChanged, which updates which controls are enabled.
            rBtnOneNotify.Checked = ti.BSmsSingleUsrExp;
            rBtnMulty.Checked = !ti.BSmsSingleUsrExp;
            
            // Intervals load only when the task holds exactly four values; otherwise the boxes
            // keep their resource text. Index 0 feeds the single mode and indexes 1 to 3 feed the
            // staged mode, in the same order that GetDaysNumberArray writes them.
            if (m_taskInfo.NSmsDayExpPeriodNotify.Length != 4) return;

            ebExpDayIntervalOwners.Text = m_taskInfo.NSmsDayExpPeriodNotify[0].ToString();
            cntbFirstInterval.Text = m_taskInfo.NSmsDayExpPeriodNotify[1].ToString();
            cntbSecondInterval.Text = m_taskInfo.NSmsDayExpPeriodNotify[2].ToString();
            cntbThirdInterval.Text = m_taskInfo.NSmsDayExpPeriodNotify[3].ToString();
        }

        private void btnNotifTempEdit_Click(object sender, EventArgs e)
        {
            // When unavailable, the handler warns, clears the task's commercial flag and turns the
            // template buttons off through SetDay1Day2Day3State.
            if (!m_available)
            {
                MessageBox.Show(ResourceStrings.GetLocalizedString53(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                m_taskInfo.BCommercialControlsEnabled = false;
                SetDay1Day2Day3State();
            }
            else
            {
                // Validation also saves the form's values into the task, so the editor sees the
                // current settings; template 0 belongs to the single mode.
                if (VfieldsValue())
                {
                    var editor = new PenTemplateEditor(m_taskInfo, m_taskInfo.UserSmsReportTemplates[0]);
                    editor.ShowDialog(this);
                }
            }
        }

        private void btnDay1TemplateEdit_Click(object sender, EventArgs e)
        {
            if (!m_available)
            {
                MessageBox.Show(ResourceStrings.GetLocalizedString53(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                m_taskInfo.BCommercialControlsEnabled = false;
                SetDay1Day2Day3State();
            }
            else
            {
                if (VfieldsValue())
                {
                    // Staged buttons 1, 2 and 3 open the templates at the same indexes.
                    var editor = new PenTemplateEditor(m_taskInfo, m_taskInfo.UserSmsReportTemplates[1]);
                    editor.ShowDialog(this);
                }
            }
        }

        private void btnDay2TemplateEdit_Click(object sender, EventArgs e)
        {
            if (!m_available)
            {
                MessageBox.Show(ResourceStrings.GetLocalizedString53(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                m_taskInfo.BCommercialControlsEnabled = false;
                SetDay1Day2Day3State();
            }
            else
            {
                if (VfieldsValue())
                {
                    var editor = new PenTemplateEditor(m_taskInfo, m_taskInfo.UserSmsReportTemplates[2]);
                    editor.ShowDialog(this);
                }
            }
        }

        private void btnDay3TemplateEdit_Click(object sender, EventArgs e)
        {
            if (!m_available)
            {
                MessageBox.Show(ResourceStrings.GetLocalizedString53(), ResourceStrings.GetLocalizedString38(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                m_taskInfo.BCommercialControlsEnabled = false;
                SetDay1Day2Day3State();
            }
            else
            {
                if (VfieldsValue())
                {
                    var editor = new PenTemplateEditor(m_taskInfo, m_taskInfo.UserSmsReportTemplates[3]);
                    editor.ShowDialog(this);
                }
            }
        }

        private void rBtnOneNotify_CheckedChanged(object sender, EventArgs e)
        {
            // The two modes are exclusive: the staged-interval controls are enabled only when this
            // button is unchecked, and the single-mode button and box only when it is checked.
            bool multiple = !rBtnOneNotify.Checked;
            lblFiveDays.Enabled = multiple;
            lblLogonName1.Enabled = multiple;
            lblQuantity.Enabled = multiple;
            lblTwolDays.Enabled = multiple;
            lblOneDay.Enabled = multiple;
            btnDay3TemplateEdit.Enabled = multiple;
            btnDay2TemplateEdit.Enabled = multiple;
            btnDay1TemplateEdit.Enabled = multiple;
            cntbThirdInterval.Enabled = multiple;
            cntbSecondInterval.Enabled = multiple;
            cntbFirstInterval.Enabled = multiple;

            btnNotifTempEdit.Enabled = rBtnOneNotify.Checked;
            ebExpDayIntervalOwners.Enabled = rBtnOneNotify.Checked;

            // An empty box would fail int.Parse in VfieldsValue, so it gets a localized default
            // text.
            if (string.IsNullOrEmpty(ebExpDayIntervalOwners.Text))
            {
                ebExpDayIntervalOwners.Text = ResourceStrings.GetLocalizedString11();
            }
        }

        private void cbOneNotify_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only ever turns buttons off. The &amp;= keeps a disabled single-mode button disabled,
        /// and the staged buttons stay on only if the first of them is already on and multiple mode
        /// is selected.
        /// </summary>
        private void SetDay1Day2Day3State()
        {
            btnNotifTempEdit.Enabled &= rBtnOneNotify.Checked;
            bool flag = (btnDay1TemplateEdit.Enabled && rBtnMulty.Checked);
            btnDay3TemplateEdit.Enabled = flag;
            btnDay2TemplateEdit.Enabled = flag;
            btnDay1TemplateEdit.Enabled = flag;
        }

        /// <summary>
        /// Checks and saves in order, showing a message and returning false at the first failure.
        /// All four intervals must parse as integers and the staged ones must strictly decrease.
        /// Both names must be non-empty and free of a resource string. Only then are the values
        /// written to m_taskInfo.
        /// </summary>
        private bool VfieldsValue()
        {
            try
            {
                int.Parse(ebExpDayIntervalOwners.Text);
                // The staged intervals must fall strictly: 10, 5, 1 passes, while 5, 5, 1 or 1, 5,
                // 10 shows the ordering message. The single-mode value is parsed only to check its
                // format.
                if (int.Parse(cntbFirstInterval.Text) <= int.Parse(cntbSecondInterval.Text) || int.Parse(cntbSecondInterval.Text) <= int.Parse(cntbThirdInterval.Text))
                {
                    MessageBox.Show(this, ResourceStrings.GetLocalizedString07(), Program.Productcode, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch
            {
                // Any parse failure, including an empty box or a number too large for int, shows
                // the format message.
                MessageBox.Show(this, ResourceStrings.GetLocalizedString06(), Program.Productcode, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (tbPropertyName.Text.Contains(ResourceStringLoader.GetString(1030556978)) || tbProviderName.Text.Contains(ResourceStringLoader.GetString(1030556978)) ||
                string.IsNullOrEmpty(tbPropertyName.Text) || string.IsNullOrEmpty(tbProviderName.Text))
            {
                MessageBox.Show(this, ResourceStrings.GetLocalizedString09(), Program.Productcode, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            try
            {
                // Fields are written one by one, so a failure partway leaves the earlier fields
                // already changed on the task.
                m_taskInfo.NSmsDayExpPeriodNotify = GetDaysNumberArray();
                m_taskInfo.BSmsSingleUsrExp = rBtnOneNotify.Checked;
                m_taskInfo.StrPropertyForEmailAdress = tbPropertyName.Text;
                m_taskInfo.StrProvider = tbProviderName.Text;
            }
            catch
            {
                MessageBox.Show(this, ResourceStrings.GetLocalizedString08(), Program.Productcode, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }

        private int[] GetDaysNumberArray()
        {
            // Order matches the constructor's reads: the single-mode interval first, then the
            // three staged ones.
            int[] daysNumberArray = new int[4];
            daysNumberArray[0] = int.Parse(ebExpDayIntervalOwners.Text);
            daysNumberArray[1] = int.Parse(cntbFirstInterval.Text);
            daysNumberArray[2] = int.Parse(cntbSecondInterval.Text);
            daysNumberArray[3] = int.Parse(cntbThirdInterval.Text);
            return daysNumberArray;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only after validation has saved the values.
            if (VfieldsValue())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel does not undo values that a template button's validation has already written
            // to the task.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Creates the controls and applies their text and layout from the form's resources. Limits
		/// the four interval boxes to 0 through 999 and starts in single-notification mode. Makes
		/// OK and Cancel the form's Accept and Cancel buttons.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomizeTextTemplatesForUserNotificationsForm));
			this.btnDay3TemplateEdit = new System.Windows.Forms.Button();
			this.lblLogonName1 = new System.Windows.Forms.Label();
			this.lblFiveDays = new System.Windows.Forms.Label();
			this.btnDay2TemplateEdit = new System.Windows.Forms.Button();
			this.lblTwolDays = new System.Windows.Forms.Label();
			this.lblOneDay = new System.Windows.Forms.Label();
			this.btnDay1TemplateEdit = new System.Windows.Forms.Button();
			this.rBtnMulty = new System.Windows.Forms.RadioButton();
			this.lblQuantity = new System.Windows.Forms.Label();
			this.rBtnOneNotify = new System.Windows.Forms.RadioButton();
			this.btnNotifTempEdit = new System.Windows.Forms.Button();
			this.lblSmsProvider = new System.Windows.Forms.Label();
			this.lblSmsPropertie = new System.Windows.Forms.Label();
			this.tbProviderName = new System.Windows.Forms.TextBox();
			this.tbPropertyName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.YourEmailForTest = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.helpExchangeServer = new PrivaLio.Controls.HelpIcon();
			this.ebExpDayIntervalOwners = new global::Ellavan.PEA.Library.CNumericTextBox();
			this.cntbThirdInterval = new global::Ellavan.PEA.Library.CNumericTextBox();
			this.cntbSecondInterval = new global::Ellavan.PEA.Library.CNumericTextBox();
			this.cntbFirstInterval = new global::Ellavan.PEA.Library.CNumericTextBox();
			this.SuspendLayout();
			// 
			// btnDay3TemplateEdit
			// 
			resources.ApplyResources(this.btnDay3TemplateEdit, ResourceStringLoader.GetString(1030559123));
			this.btnDay3TemplateEdit.Name = ResourceStringLoader.GetString(1030559123);
			this.btnDay3TemplateEdit.UseVisualStyleBackColor = true;
			this.btnDay3TemplateEdit.Click += new global::System.EventHandler(this.btnDay3TemplateEdit_Click);
			// 
			// lblLogonName1
			// 
			resources.ApplyResources(this.lblLogonName1, ResourceStringLoader.GetString(1030559100));
			this.lblLogonName1.Name = ResourceStringLoader.GetString(1030559100);
			// 
			// lblFiveDays
			// 
			resources.ApplyResources(this.lblFiveDays, ResourceStringLoader.GetString(1030559054));
			this.lblFiveDays.Name = ResourceStringLoader.GetString(1030559054);
			// 
			// btnDay2TemplateEdit
			// 
			resources.ApplyResources(this.btnDay2TemplateEdit, ResourceStringLoader.GetString(1030559040));
			this.btnDay2TemplateEdit.Name = ResourceStringLoader.GetString(1030559040);
			this.btnDay2TemplateEdit.UseVisualStyleBackColor = true;
			this.btnDay2TemplateEdit.Click += new global::System.EventHandler(this.btnDay2TemplateEdit_Click);
			// 
			// lblTwolDays
			// 
			resources.ApplyResources(this.lblTwolDays, ResourceStringLoader.GetString(1030559016));
			this.lblTwolDays.Name = ResourceStringLoader.GetString(1030559016);
			// 
			// lblOneDay
			// 
			resources.ApplyResources(this.lblOneDay, ResourceStringLoader.GetString(1030559034));
			this.lblOneDay.Name = ResourceStringLoader.GetString(1030559034);
			// 
			// btnDay1TemplateEdit
			// 
			resources.ApplyResources(this.btnDay1TemplateEdit, ResourceStringLoader.GetString(1030558988));
			this.btnDay1TemplateEdit.Name = ResourceStringLoader.GetString(1030558988);
			this.btnDay1TemplateEdit.UseVisualStyleBackColor = true;
			this.btnDay1TemplateEdit.Click += new global::System.EventHandler(this.btnDay1TemplateEdit_Click);
			// 
			// rBtnMulty
			// 
			resources.ApplyResources(this.rBtnMulty, ResourceStringLoader.GetString(1030558997));
			this.rBtnMulty.Name = ResourceStringLoader.GetString(1030558997);
			this.rBtnMulty.UseVisualStyleBackColor = true;
			this.rBtnMulty.CheckedChanged += new global::System.EventHandler(this.cbOneNotify_CheckedChanged);
			// 
			// lblQuantity
			// 
			resources.ApplyResources(this.lblQuantity, ResourceStringLoader.GetString(1030559487));
			this.lblQuantity.Name = ResourceStringLoader.GetString(1030559487);
			// 
			// rBtnOneNotify
			// 
			resources.ApplyResources(this.rBtnOneNotify, ResourceStringLoader.GetString(1030559474));
			this.rBtnOneNotify.Checked = true;
			this.rBtnOneNotify.Name = ResourceStringLoader.GetString(1030559474);
			this.rBtnOneNotify.TabStop = true;
			this.rBtnOneNotify.UseVisualStyleBackColor = true;
			this.rBtnOneNotify.CheckedChanged += new global::System.EventHandler(this.rBtnOneNotify_CheckedChanged);
			// 
			// btnNotifTempEdit
			// 
			resources.ApplyResources(this.btnNotifTempEdit, ResourceStringLoader.GetString(1030559454));
			this.btnNotifTempEdit.Name = ResourceStringLoader.GetString(1030559454);
			this.btnNotifTempEdit.UseVisualStyleBackColor = true;
			this.btnNotifTempEdit.Click += new global::System.EventHandler(this.btnNotifTempEdit_Click);
			// 
			// lblSmsProvider
			// 
			resources.ApplyResources(this.lblSmsProvider, ResourceStringLoader.GetString(1030559400));
			this.lblSmsProvider.Name = ResourceStringLoader.GetString(1030559400);
			// 
			// lblSmsPropertie
			// 
			resources.ApplyResources(this.lblSmsPropertie, ResourceStringLoader.GetString(1030559418));
			this.lblSmsPropertie.Name = ResourceStringLoader.GetString(1030559418);
			// 
			// tbProviderName
			// 
			resources.ApplyResources(this.tbProviderName, ResourceStringLoader.GetString(1030559373));
			this.tbProviderName.Name = ResourceStringLoader.GetString(1030559373);
			// 
			// tbPropertyName
			// 
			resources.ApplyResources(this.tbPropertyName, ResourceStringLoader.GetString(1030559384));
			this.tbPropertyName.Name = ResourceStringLoader.GetString(1030559384);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, ResourceStringLoader.GetString(1030559331));
			this.label1.Name = ResourceStringLoader.GetString(1030559331);
			// 
			// YourEmailForTest
			// 
			resources.ApplyResources(this.YourEmailForTest, ResourceStringLoader.GetString(1030559350));
			this.YourEmailForTest.Name = ResourceStringLoader.GetString(1030559350);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, ResourceStringLoader.GetString(1030559305));
			this.btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = ResourceStringLoader.GetString(1030559305);
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new global::System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, ResourceStringLoader.GetString(1030559321));
			this.btnOK.Name = ResourceStringLoader.GetString(1030559321);
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new global::System.EventHandler(this.btnOK_Click);
			// 
			// helpExchangeServer
			// 
			this.helpExchangeServer.Image = ((global::System.Drawing.Image)(resources.GetObject(ResourceStringLoader.GetString(1030559277))));
			resources.ApplyResources(this.helpExchangeServer, ResourceStringLoader.GetString(1030559287));
			this.helpExchangeServer.Name = ResourceStringLoader.GetString(1030559287);
			this.helpExchangeServer.TabStop = false;
			this.helpExchangeServer.ToolTipText = "";
			// 
			// ebExpDayIntervalOwners
			// 
			resources.ApplyResources(this.ebExpDayIntervalOwners, ResourceStringLoader.GetString(1030559239));
			this.ebExpDayIntervalOwners.MaxValue = 999;
			this.ebExpDayIntervalOwners.MinValue = 0;
			this.ebExpDayIntervalOwners.Name = ResourceStringLoader.GetString(1030559239);
			// 
			// cntbThirdInterval
			// 
			resources.ApplyResources(this.cntbThirdInterval, ResourceStringLoader.GetString(1030559722));
			this.cntbThirdInterval.MaxValue = 999;
			this.cntbThirdInterval.MinValue = 0;
			this.cntbThirdInterval.Name = ResourceStringLoader.GetString(1030559722);
			// 
			// cntbSecondInterval
			// 
			resources.ApplyResources(this.cntbSecondInterval, ResourceStringLoader.GetString(1030559730));
			this.cntbSecondInterval.MaxValue = 999;
			this.cntbSecondInterval.MinValue = 0;
			this.cntbSecondInterval.Name = ResourceStringLoader.GetString(1030559730);
			// 
			// cntbFirstInterval
			// 
			resources.ApplyResources(this.cntbFirstInterval, ResourceStringLoader.GetString(1030559705));
			this.cntbFirstInterval.MaxValue = 999;
			this.cntbFirstInterval.MinValue = 0;
			this.cntbFirstInterval.Name = ResourceStringLoader.GetString(1030559705);
			// 
			// CustomizeTextTemplatesForUserNotificationsForm
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, ResourceStringLoader.GetString(1030559649));
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.helpExchangeServer);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.YourEmailForTest);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tbPropertyName);
			this.Controls.Add(this.tbProviderName);
			this.Controls.Add(this.lblSmsPropertie);
			this.Controls.Add(this.ebExpDayIntervalOwners);
			this.Controls.Add(this.btnDay3TemplateEdit);
			this.Controls.Add(this.lblLogonName1);
			this.Controls.Add(this.cntbThirdInterval);
			this.Controls.Add(this.lblFiveDays);
			this.Controls.Add(this.btnDay2TemplateEdit);
			this.Controls.Add(this.lblTwolDays);
			this.Controls.Add(this.cntbSecondInterval);
			this.Controls.Add(this.lblOneDay);
			this.Controls.Add(this.btnDay1TemplateEdit);
			this.Controls.Add(this.rBtnMulty);
			this.Controls.Add(this.lblQuantity);
			this.Controls.Add(this.cntbFirstInterval);
			this.Controls.Add(this.rBtnOneNotify);
			this.Controls.Add(this.btnNotifTempEdit);
			this.Controls.Add(this.lblSmsProvider);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = ResourceStringLoader.GetString(1030559669);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
