using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace PrivaLio
{
	public class LicenseDialogNew : Form
	{
		public LicenseDialogNew(LicenseHelper licenseHelper, bool isFreeAvalible)
		{
			InitializeComponent();
			TopMost = Form_Utils.TopMostDefine(true);
			AcceptButton = okButton;
			isFreeAvailable = isFreeAvalible;
			isFull = licenseHelper.isCommercial;
			isEval = isFull ? licenseHelper.IsEval() : false;
			var checkAvaliable = LicenseHelper.m_TrialDays - licenseHelper.ExpirationTimeSpan.Days;
			Text = licenseHelper.productname;
			freeRadioButton.Text = LocalizedResources.ResourceText135();
			evaluationRadioButton.Text = String.Format(LocalizedResources.ResourceText129(),  checkAvaliable < 1 ? 0 : checkAvaliable);
			fullRadioButton.Text = LocalizedResources.ResourceText136();
			customerNameTextBox.Text = companyName = licenseHelper.licenseName;
			countTextBox.Text = licenseCount = licenseHelper.licenseCount;
			codeTextBox.Text = licenseCode = licenseHelper.licenseCode;
			if (!isFreeAvalible)
			{
				freeRadioButton.Visible = false;
			}
			if (checkAvaliable < 1)
			{
				evaluationRadioButton.Enabled = false;
				isEval = false;
				if (!isFreeAvalible)
				{
					freeRadioButton.Text = LocalizedResources.ResourceText134();
					freeRadioButton.Visible = true;
				}
			}
			if (isFull || !isFreeAvailable)
			{
				if (isEval)
				{
					evaluationRadioButton.Checked = true;
					return;
				}
				fullRadioButton.Checked = true;
				return;
			}
			else
			{
				freeRadioButton.Checked = true;
			}
		}

		public bool IsFull
		{
			get
			{
				return isFull;
			}
		}

		public bool IsEval
		{
			get
			{
				return isEval;
			}
		}

		public string LicenseCompanyName
		{
			get
			{
				return companyName;
			}
		}

		public string LicenseCount
		{
			get
			{
				return licenseCount;
			}
		}

		public string LicenseCode
		{
			get
			{
				return licenseCode;
			}
		}

		private void okButton_Click(object a, EventArgs b)
		{
			companyName = customerNameTextBox.Text.Trim();
			licenseCount = countTextBox.Text.Trim();
			licenseCode = codeTextBox.Text.Trim();
			isEval = evaluationRadioButton.Checked;
			isFull = !freeRadioButton.Checked;
			DialogResult = DialogResult.OK;
			if (!isFreeAvailable && freeRadioButton.Checked)
			{
				DialogResult = DialogResult.Cancel;
			}
			Close();
		}

		private void contactLinkLabel_LinkClicked(object a, LinkLabelLinkClickedEventArgs b)
		{
			try
			{
				Process.Start("http://www.vendor.example/contact.html");
			}
			catch (Exception)
			{
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ClassStyle |= 512;
				return createParams;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			evaluationLabel = new Label();
			infoLabel = new Label();
			contactLinkLabel = new LinkLabel();
			contactLabel = new Label();
			evaluationRadioButton = new RadioButton();
			fullRadioButton = new RadioButton();
			countTextBox = new TextBox();
			codeTextBox = new TextBox();
			customerNameTextBox = new TextBox();
			customerNameLabel = new Label();
			usersQuantityLabel = new Label();
			licenseCodeLabel = new Label();
			okButton = new Button();
			emptyLabel = new Label();
			freeRadioButton = new RadioButton();
			SuspendLayout();
			evaluationLabel.Location = new System.Drawing.Point(11, 9);
			evaluationLabel.Margin = new Padding(0);
			evaluationLabel.Name = "lEvaluation";
			evaluationLabel.Size = new System.Drawing.Size(322, 15);
			evaluationLabel.TabIndex = 0;
			evaluationLabel.Text = StringLookup.hg(284439505);
			infoLabel.Location = new System.Drawing.Point(154, 9);
			infoLabel.Name = "label6";
			infoLabel.Size = new System.Drawing.Size(186, 13);
			infoLabel.TabIndex = 1;
			infoLabel.Text = "label6";
			contactLinkLabel.AutoSize = true;
			contactLinkLabel.Location = new System.Drawing.Point(181, 209);
			contactLinkLabel.Name = StringLookup.hg(284439084);
			contactLinkLabel.Size = new System.Drawing.Size(121, 13);
			contactLinkLabel.TabIndex = 14;
			contactLinkLabel.TabStop = true;
			contactLinkLabel.Text = "http://www.vendor.example/contact.html";
			contactLinkLabel.LinkClicked += contactLinkLabel_LinkClicked;
			contactLabel.AutoSize = true;
			contactLabel.Location = new System.Drawing.Point(12, 209);
			contactLabel.Name = StringLookup.hg(284439071);
			contactLabel.Size = new System.Drawing.Size(160, 13);
			contactLabel.TabIndex = 13;
			contactLabel.Text = StringLookup.hg(284439058);
			evaluationRadioButton.AutoSize = true;
			evaluationRadioButton.Location = new System.Drawing.Point(15, 57);
			evaluationRadioButton.Name = "rbEvaluation";
			evaluationRadioButton.Size = new System.Drawing.Size(75, 17);
			evaluationRadioButton.TabIndex = 3;
			evaluationRadioButton.TabStop = true;
			evaluationRadioButton.Text = "Continued";
			evaluationRadioButton.UseVisualStyleBackColor = true;
			fullRadioButton.AutoSize = true;
			fullRadioButton.Location = new System.Drawing.Point(15, 80);
			fullRadioButton.Name = "rbFull";
			fullRadioButton.Size = new System.Drawing.Size(89, 17);
			fullRadioButton.TabIndex = 4;
			fullRadioButton.TabStop = true;
			fullRadioButton.Text = "Custom key:";
			fullRadioButton.UseVisualStyleBackColor = true;
			fullRadioButton.CheckedChanged += delegate(object a, EventArgs b)
			{
				customerNameTextBox.Enabled = fullRadioButton.Checked;
				countTextBox.Enabled = fullRadioButton.Checked;
				codeTextBox.Enabled = fullRadioButton.Checked;
			};
			countTextBox.Enabled = false;
			countTextBox.Location = new System.Drawing.Point(138, 129);
			countTextBox.Name = "cnt";
			countTextBox.Size = new System.Drawing.Size(195, 20);
			countTextBox.TabIndex = 8;
			codeTextBox.Enabled = false;
			codeTextBox.Location = new System.Drawing.Point(138, 155);
			codeTextBox.Name = "code";
			codeTextBox.Size = new System.Drawing.Size(195, 20);
			codeTextBox.TabIndex = 10;
			customerNameTextBox.Enabled = false;
			customerNameTextBox.Location = new System.Drawing.Point(138, 103);
			customerNameTextBox.Name = "customername";
			customerNameTextBox.Size = new System.Drawing.Size(195, 20);
			customerNameTextBox.TabIndex = 6;
			customerNameLabel.AutoSize = true;
			customerNameLabel.Location = new System.Drawing.Point(51, 106);
			customerNameLabel.Name = "lblCustomerName";
			customerNameLabel.Size = new System.Drawing.Size(83, 13);
			customerNameLabel.TabIndex = 5;
			customerNameLabel.Text = "Company Name";
			usersQuantityLabel.AutoSize = true;
			usersQuantityLabel.Location = new System.Drawing.Point(51, 132);
			usersQuantityLabel.Name = "lblUsersQuantity";
			usersQuantityLabel.Size = new System.Drawing.Size(77, 13);
			usersQuantityLabel.TabIndex = 7;
			usersQuantityLabel.Text = "Users Quantity";
			licenseCodeLabel.AutoSize = true;
			licenseCodeLabel.Location = new System.Drawing.Point(51, 158);
			licenseCodeLabel.Name = "label3";
			licenseCodeLabel.Size = new System.Drawing.Size(74, 13);
			licenseCodeLabel.TabIndex = 9;
			licenseCodeLabel.Text = "License Code";
			okButton.Location = new System.Drawing.Point(137, 181);
			okButton.Name = "OK";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 11;
			okButton.Text = "&OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += okButton_Click;
			emptyLabel.AutoSize = true;
			emptyLabel.Location = new System.Drawing.Point(154, 82);
			emptyLabel.Name = "label7";
			emptyLabel.Size = new System.Drawing.Size(0, 13);
			emptyLabel.TabIndex = 15;
			freeRadioButton.AutoSize = true;
			freeRadioButton.Location = new System.Drawing.Point(15, 34);
			freeRadioButton.Name = "radioButton7";
			freeRadioButton.Size = new System.Drawing.Size(46, 17);
			freeRadioButton.TabIndex = 16;
			freeRadioButton.TabStop = true;
			freeRadioButton.Text = "Free";
			freeRadioButton.UseVisualStyleBackColor = true;
			base.AcceptButton = okButton;
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(348, 236);
			Controls.Add(freeRadioButton);
			Controls.Add(emptyLabel);
			Controls.Add(evaluationLabel);
			Controls.Add(okButton);
			Controls.Add(licenseCodeLabel);
			Controls.Add(usersQuantityLabel);
			Controls.Add(customerNameLabel);
			Controls.Add(customerNameTextBox);
			Controls.Add(codeTextBox);
			Controls.Add(countTextBox);
			Controls.Add(fullRadioButton);
			Controls.Add(evaluationRadioButton);
			Controls.Add(contactLabel);
			Controls.Add(contactLinkLabel);
			Controls.Add(infoLabel);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "Activation";
			ShowIcon = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterParent;
			base.Text = "Activation";
			TopMost = true;
			ResumeLayout(false);
			PerformLayout();
		}

		private bool isFull;

		private bool isEval;

		private bool isFreeAvailable = true;

		private string companyName = string.Empty;

		private string licenseCount = string.Empty;

		private string licenseCode = string.Empty;

		private IContainer components;

		private Label evaluationLabel;

		private Label infoLabel;

		private LinkLabel contactLinkLabel;

		private Label contactLabel;

		private RadioButton evaluationRadioButton;

		private RadioButton fullRadioButton;

		private TextBox countTextBox;

		private TextBox codeTextBox;

		private TextBox customerNameTextBox;

		private Label customerNameLabel;

		private Label usersQuantityLabel;

		private Label licenseCodeLabel;

		private Button okButton;

		private Label emptyLabel;

		private RadioButton freeRadioButton;
	}
}
