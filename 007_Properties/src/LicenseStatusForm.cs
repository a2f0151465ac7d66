/*
 * Shows a fixed dialog explaining why the program cannot run under the current license state. The
 * constructor builds all four message panels, then InitializeControls queries the license manager,
 * resizes the form, wires the matching panel's link to start a web page and brings that panel to
 * the front. InitializeComponent must run first because InitializeControls uses its controls.
 */
using System;
using Ellavan.IUT.Library.License;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

public sealed class LicenseStatusForm : Form {
	private readonly ILicenseManager _licenseManager;
	private Button _btnOk;
	private Panel _pnlNoLicense;
	private LinkLabel _linkNoLicense;
	private Panel _pnlTrialExpired;
	private LinkLabel _linkTrialExpired;
	private Panel _pnlLicenseExpired;
	private LinkLabel _linkLicenseExpired;
	private Panel _pnlFreeware;
	private LinkLabel _linkFreeware;
	private IContainer components = null;

	public LicenseStatusForm(ILicenseManager licenseManager) {
		InitializeComponent();
		_licenseManager = licenseManager;
		this.InitializeControls();
	}

	/// <summary>
	/// States are checked in order: unavailable, freeware, expired; any other state throws from the
	/// constructor.
	/// </summary>
	private void InitializeControls() {
		// Set dialog size and visible panel
		if (this._licenseManager.IsUnavailable) {
			this.Size = new System.Drawing.Size(483, 142);
			this._linkNoLicense.LinkClicked += (sender, args) => Process.Start("http://www.vendor.example/download/iut/keys/getkeyiut.htm");
			this._pnlNoLicense.BringToFront();
		} else if (this._licenseManager.IsFreeware) {
			this.Size = new System.Drawing.Size(658, 160);
			// The freeware label's text comes from resources, so these character offsets (123 for
			// 31 chars, 252 for 18) must match it.
			this._linkFreeware.Links.Add(123, 31, "http://www.vendor.example/download/iut/keys/getkeyiut.htm");
			this._linkFreeware.Links.Add(252, 18, "http://www.vendor.example/download/iut/keys/licenseaggreementiut.htm");
			this._linkFreeware.LinkClicked += (sender, args) => {
				// A link whose data is null or different opens the second page.
				if (args.Link.LinkData != null && args.Link.LinkData.ToString().Equals("http://www.vendor.example/download/iut/keys/getkeyiut.htm", StringComparison.InvariantCultureIgnoreCase))
					Process.Start("http://www.vendor.example/download/iut/keys/getkeyiut.htm");
				else
					Process.Start("http://www.vendor.example/download/iut/keys/licenseaggreementiut.htm");
			};
			this._pnlFreeware.BringToFront();
		} else if (this._licenseManager.Expired) {
			// Trial and paid expiry both open the same page.
			if (this._licenseManager.IsEvaluation) {
				this.Size = new System.Drawing.Size(501, 142);
				this._linkTrialExpired.LinkClicked += (sender, args) => Process.Start("http://www.vendor.example/download/iut/keys/getkeyiut.htm");
				this._pnlTrialExpired.BringToFront();
			} else {
				this.Size = new System.Drawing.Size(657, 142);
				this._linkLicenseExpired.LinkClicked += (sender, args) => Process.Start("http://www.vendor.example/download/iut/keys/getkeyiut.htm");

				this._pnlLicenseExpired.BringToFront();
			}
		} else {
			throw new NotImplementedException("Unsupported license state.");
		}
	}

	protected override void Dispose(bool disposing) {
		if (disposing && this.components != null) {
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The OK button is both accept and cancel button, so Enter and Esc close the dialog with OK.
	/// </summary>
	private void InitializeComponent() {
		ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseStatusForm));
		this._btnOk = new Button();
		this._pnlNoLicense = new Panel();
		this._linkNoLicense = new LinkLabel();
		this._pnlTrialExpired = new Panel();
		this._linkTrialExpired = new LinkLabel();
		this._pnlLicenseExpired = new Panel();
		this._linkLicenseExpired = new LinkLabel();
		this._pnlFreeware = new Panel();
		this._linkFreeware = new LinkLabel();
		this._pnlNoLicense.SuspendLayout();
		this._pnlTrialExpired.SuspendLayout();
		this._pnlLicenseExpired.SuspendLayout();
		this._pnlFreeware.SuspendLayout();
		this.SuspendLayout();
		//
		// _btnOk
		//
		this._btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		this._btnOk.BackColor = System.Drawing.SystemColors.Control;
		this._btnOk.DialogResult = DialogResult.OK;
		this._btnOk.Font = new System.Drawing.Font("Segoe UI", 9f);
		this._btnOk.Location = new System.Drawing.Point(546, 71);
		this._btnOk.Name = "_btnOk";
		this._btnOk.Size = new System.Drawing.Size(83, 23);
		this._btnOk.TabIndex = 0;
		this._btnOk.Text = "OK";
		this._btnOk.UseVisualStyleBackColor = true;
		this._btnOk.Click += (sender, args) => {
			this.DialogResult = DialogResult.OK;
			this.Close();
		};
		//
		// _pnlNoLicense
		//
		this._pnlNoLicense.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._pnlNoLicense.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this._pnlNoLicense.BackColor = System.Drawing.SystemColors.Window;
		this._pnlNoLicense.Controls.Add(this._linkNoLicense);
		this._pnlNoLicense.Location = new System.Drawing.Point(0, 0);
		this._pnlNoLicense.Name = "_pnlNoLicense";
		this._pnlNoLicense.Size = new System.Drawing.Size(641, 65);
		this._pnlNoLicense.TabIndex = 0;
		//
		// _linkNoLicense
		//
		this._linkNoLicense.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this._linkNoLicense.LinkArea = new LinkArea(120, 31);
		this._linkNoLicense.Location = new System.Drawing.Point(12, 22);
		this._linkNoLicense.Name = "_linkNoLicense";
		this._linkNoLicense.Size = new System.Drawing.Size(617, 37);
		this._linkNoLicense.TabIndex = 1;
		this._linkNoLicense.TabStop = true;
		this._linkNoLicense.Text = "No valid license was found for this product, so the program cannot continue to work. To obtain a license key, please click request a free license key here.";
		this._linkNoLicense.UseCompatibleTextRendering = true;
		//
		// _pnlTrialExpired
		//
		this._pnlTrialExpired.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._pnlTrialExpired.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this._pnlTrialExpired.BackColor = System.Drawing.SystemColors.Window;
		this._pnlTrialExpired.Controls.Add(this._linkTrialExpired);
		this._pnlTrialExpired.Location = new System.Drawing.Point(0, 0);
		this._pnlTrialExpired.Name = "_pnlTrialExpired";
		this._pnlTrialExpired.Size = new System.Drawing.Size(641, 65);
		this._pnlTrialExpired.TabIndex = 1;
		//
		// _linkTrialExpired
		//
		this._linkTrialExpired.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this._linkTrialExpired.LinkArea = new LinkArea(118, 31);
		this._linkTrialExpired.Location = new System.Drawing.Point(12, 22);
		this._linkTrialExpired.Name = "_linkTrialExpired";
		this._linkTrialExpired.Size = new System.Drawing.Size(617, 37);
		this._linkTrialExpired.TabIndex = 1;
		this._linkTrialExpired.TabStop = true;
		this._linkTrialExpired.Text = "The evaluation period of this product has expired and the program cannot continue to work. To go on using it, please request a license key here.";
		this._linkTrialExpired.UseCompatibleTextRendering = true;
		//
		// _pnlLicenseExpired
		//
		this._pnlLicenseExpired.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._pnlLicenseExpired.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this._pnlLicenseExpired.BackColor = System.Drawing.SystemColors.Window;
		this._pnlLicenseExpired.Controls.Add(this._linkLicenseExpired);
		this._pnlLicenseExpired.Location = new System.Drawing.Point(0, 0);
		this._pnlLicenseExpired.Name = "_pnlLicenseExpired";
		this._pnlLicenseExpired.Size = new System.Drawing.Size(641, 65);
		this._pnlLicenseExpired.TabIndex = 2;
		//
		// _linkLicenseExpired
		//
		this._linkLicenseExpired.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._linkLicenseExpired.LinkArea = new LinkArea(142, 23);
		this._linkLicenseExpired.Location = new System.Drawing.Point(12, 22);
		this._linkLicenseExpired.Name = "_linkLicenseExpired";
		this._linkLicenseExpired.Size = new System.Drawing.Size(617, 31);
		this._linkLicenseExpired.TabIndex = 1;
		this._linkLicenseExpired.TabStop = true;
		this._linkLicenseExpired.Text = "Your license for this product has expired and the program cannot continue to work. To renew your license and keep using the program, please request a new license key.";
		this._linkLicenseExpired.UseCompatibleTextRendering = true;
		//
		// _pnlFreeware
		//
		this._pnlFreeware.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._pnlFreeware.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this._pnlFreeware.BackColor = System.Drawing.SystemColors.Window;
		this._pnlFreeware.Controls.Add(this._linkFreeware);
		this._pnlFreeware.Location = new System.Drawing.Point(0, 0);
		this._pnlFreeware.Name = "_pnlFreeware";
		this._pnlFreeware.Size = new System.Drawing.Size(641, 65);
		this._pnlFreeware.TabIndex = 3;
		//
		// _linkFreeware
		//
		this._linkFreeware.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._linkFreeware.LinkArea = new LinkArea(0, 0);
		this._linkFreeware.Location = new System.Drawing.Point(12, 22);
		this._linkFreeware.Name = "_linkFreeware";
		this._linkFreeware.Size = new System.Drawing.Size(617, 31);
		this._linkFreeware.TabIndex = 1;
		this._linkFreeware.Text = resources.GetString("_linkFreeware.Text");
		//
		// LicenseStatusForm
		//
		this.AcceptButton = this._btnOk;
		this.AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = this._btnOk;
		this.ClientSize = new System.Drawing.Size(641, 103);
		this.Controls.Add(this._pnlTrialExpired);
		this.Controls.Add(this._pnlLicenseExpired);
		this.Controls.Add(this._pnlFreeware);
		this.Controls.Add(this._pnlNoLicense);
		this.Controls.Add(this._btnOk);
		this.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "LicenseStatusForm";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.SizeGripStyle = SizeGripStyle.Hide;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "License Information";
		this._pnlNoLicense.ResumeLayout(false);
		this._pnlTrialExpired.ResumeLayout(false);
		this._pnlLicenseExpired.ResumeLayout(false);
		this._pnlFreeware.ResumeLayout(false);
		this.ResumeLayout(false);
	}
}
