/*
 * Modal dialog for choosing between the domain policy and a custom maximum password age in days.
 * Choosing custom enables the numeric box and fills it with a resource default, and each text
 * change updates maxAgeDays. On OK with the domain option, the task's NManMaxPwdAge is cleared
 * before CExpPassFinder.GetMaxPwdAge runs on the task; if that throws, an error is shown, custom
 * is selected and the dialog stays open.
 */
using Ellavan.PEA.Library;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class PasswordAgeDialog : Form
{
	public PasswordAgeDialog(CTaskInfo taskInfo)
	{
		this.InitializeComponent();
		this.TopMost = false;
		this.taskInfo = taskInfo;
	}

	private void OnCustomAgeCheckedChanged(object sender, EventArgs e)
	{
		this.ageTextBox.Enabled = this.customAgeRadio.Checked;
		bool isCustom = this.customAgeRadio.Checked;
		if (isCustom)
		{
			this.ageTextBox.Text = StringResources.GetText88();
		}
		else
		{
			// Leaving custom mode clears the value, so null goes with the domain option.
			this.maxAgeDays = null;
		}
	}

	private void OnAgeTextChanged(object sender, EventArgs e)
	{
		try
		{
			this.maxAgeDays = new int?(int.Parse(this.ageTextBox.Text));
		}
		catch
		{
			// Text that int.Parse rejects, such as an empty box, gives 0 instead of keeping the
			// previous value.
			this.maxAgeDays = new int?(0);
		}
	}

	private void OnOkClick(object sender, EventArgs e)
	{
		bool useDomainPolicy = this.domainPolicyRadio.Checked;
		if (useDomainPolicy)
		{
			try
			{
				this.taskInfo.NManMaxPwdAge = null;
				CExpPassFinder finder = new CExpPassFinder();
				finder.GetMaxPwdAge(this.taskInfo);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, StringResources.GetText08(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				// Returning here skips setting DialogResult, so the dialog stays open with the age
				// box enabled by the custom handler.
				this.customAgeRadio.Checked = true;
				return;
			}
		}
		else
		{
			// Parses the box again so maxAgeDays matches its current text even if no TextChanged
			// event fired.
			this.OnAgeTextChanged(null, null);
		}
		base.DialogResult = DialogResult.OK;
	}

	private void OnCancelClick(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.Cancel;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.domainPolicyRadio = new RadioButton();
		this.customAgeRadio = new RadioButton();
		this.daysLabel = new Label();
		this.okButton = new Button();
		this.cancelButton = new Button();
		this.descriptionLabel = new Label();
		this.ageTextBox = new CNumericTextBox();
		base.SuspendLayout();
		this.domainPolicyRadio.AutoSize = true;
		this.domainPolicyRadio.Location = new System.Drawing.Point(23, 28);
		this.domainPolicyRadio.Name = ResourceText.ay(-1208707068);
		this.domainPolicyRadio.Size = new Size(168, 17);
		this.domainPolicyRadio.TabIndex = 0;
		this.domainPolicyRadio.TabStop = true;
		this.domainPolicyRadio.Text = ResourceText.ay(-1208707017);
		this.domainPolicyRadio.UseVisualStyleBackColor = true;
		this.customAgeRadio.AutoSize = true;
		this.customAgeRadio.Location = new System.Drawing.Point(23, 51);
		this.customAgeRadio.Name = ResourceText.ay(-1208706980);
		this.customAgeRadio.Size = new Size(196, 17);
		this.customAgeRadio.TabIndex = 1;
		this.customAgeRadio.TabStop = true;
		this.customAgeRadio.Text = ResourceText.ay(-1208706993);
		this.customAgeRadio.UseVisualStyleBackColor = true;
		this.customAgeRadio.CheckedChanged += this.OnCustomAgeCheckedChanged;
		this.daysLabel.AutoSize = true;
		this.daysLabel.Location = new System.Drawing.Point(264, 55);
		this.daysLabel.Name = ResourceText.ay(-1208709842);
		this.daysLabel.Size = new Size(29, 13);
		this.daysLabel.TabIndex = 3;
		this.daysLabel.Text = ResourceText.ay(-1208706921);
		this.okButton.Location = new System.Drawing.Point(137, 79);
		this.okButton.Name = ResourceText.ay(-1208706942);
		this.okButton.Size = new Size(75, 23);
		this.okButton.TabIndex = 4;
		this.okButton.Text = ResourceText.ay(-1208709932);
		this.okButton.UseVisualStyleBackColor = true;
		this.okButton.Click += this.OnOkClick;
		this.cancelButton.DialogResult = DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(218, 79);
		this.cancelButton.Name = ResourceText.ay(-1208706930);
		this.cancelButton.Size = new Size(75, 23);
		this.cancelButton.TabIndex = 5;
		this.cancelButton.Text = ResourceText.ay(-1208709940);
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += this.OnCancelClick;
		this.descriptionLabel.Location = new System.Drawing.Point(9, 9);
		this.descriptionLabel.Name = ResourceText.ay(-1208706882);
		this.descriptionLabel.Size = new Size(284, 18);
		this.descriptionLabel.TabIndex = 6;
		this.descriptionLabel.Text = ResourceText.ay(-1208706901);
		this.ageTextBox.Enabled = false;
		this.ageTextBox.Location = new System.Drawing.Point(218, 50);
		this.ageTextBox.MaxValue = 999;
		this.ageTextBox.MinValue = 0;
		this.ageTextBox.Name = ResourceText.ay(-1208706835);
		this.ageTextBox.RightToLeft = RightToLeft.Yes;
		this.ageTextBox.Size = new Size(40, 20);
		this.ageTextBox.TabIndex = 2;
		this.ageTextBox.Text = ResourceText.ay(-1208706785);
		this.ageTextBox.TextChanged += this.OnAgeTextChanged;
		base.AcceptButton = this.okButton;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.cancelButton;
		base.ClientSize = new Size(305, 114);
		base.Controls.Add(this.descriptionLabel);
		base.Controls.Add(this.cancelButton);
		base.Controls.Add(this.okButton);
		base.Controls.Add(this.daysLabel);
		base.Controls.Add(this.ageTextBox);
		base.Controls.Add(this.customAgeRadio);
		base.Controls.Add(this.domainPolicyRadio);
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = ResourceText.ay(-1208706808);
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterParent;
		this.Text = ResourceText.ay(-1208706775);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private readonly CTaskInfo taskInfo;

	/// <summary>
	/// Null while the domain option is selected; otherwise the parsed days, or 0 when the text
	/// can't be parsed.
	/// </summary>
	internal int? maxAgeDays;

	private IContainer components = null;

	private RadioButton domainPolicyRadio;

	private RadioButton customAgeRadio;

	private CNumericTextBox ageTextBox;

	private Label daysLabel;

	private Button okButton;

	private Button cancelButton;

	private Label descriptionLabel;
}
