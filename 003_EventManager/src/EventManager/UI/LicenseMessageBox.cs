/*
 * Modal notice that brings one of four overlapping panels to the front, chosen from the license
 * manager's state, and resizes the form to fit that panel. InitControl tests unavailable, then
 * freeware, then expired; an expired license is further split by whether it is an evaluation. It
 * wires the chosen panel's link to start a process for its target, and any other state throws. The
 * OK button closes the form with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.Elm.Common;

namespace EventManager.UI
{
   public class LicenseMessageBox : Form
   {
      private Button okButton;
      private Panel noLicensePanel;
      private LinkLabel noLicenseLink;
      private Panel longevityPanel;
      private LinkLabel longevityLinkLabel;
      private readonly ELMLib.License.ILicenseManager licenser;
      private Panel deadlinePanel;
      private LinkLabel deadlineLink;
      private Panel freewarePanel;
      private System.Windows.Forms.LinkLabel freewareLinkLabel;
      private System.ComponentModel.IContainer components = null;

      public LicenseMessageBox(ELMLib.License.ILicenseManager license)
      {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
         licenser = license;
         // This must follow InitializeComponent, because it reads the panels and link labels
         // created there.
         InitControl();
      }

      private void InitControl()
      {
         // The order of the checks matters: a license that reports both unavailable and freeware
         // gets the unavailable panel.
         if (licenser.IsUnavailable)
         {
            Size = new Size(483, 142);
            noLicenseLink.LinkClicked += (o, e) => System.Diagnostics.Process.Start("http://www.ellavan.com"); ;
            noLicensePanel.BringToFront();
         }
         else if(licenser.IsFreeware)
         {
            Size = new Size(658, 160);
            // Two link regions are given by character offset and length within the text loaded
            // from resources. Each region's LinkData tells the click handler which target to
            // start.
            freewareLinkLabel.Links.Add(123, 31, "http://www.ellavan.com");
            freewareLinkLabel.Links.Add(252, 18, "mailto:sales@ellavan.com");
            freewareLinkLabel.LinkClicked += (o, e) =>
            {
               // Any link whose data is not the first target, including null data, starts the
               // second target.
               if ((e.Link.LinkData != null) && e.Link.LinkData.ToString().Equals("http://www.ellavan.com", StringComparison.InvariantCultureIgnoreCase))
                  System.Diagnostics.Process.Start("http://www.ellavan.com");
               else
                  System.Diagnostics.Process.Start("mailto:sales@ellavan.com");
            };
            freewarePanel.BringToFront();
         }
         else if(licenser.IsExpired)
         {
            // Expired evaluation licenses and other expired licenses get different panels and form
            // widths.
            if (licenser.IsEvaluation)
            {
               Size = new Size(501, 142);
               longevityLinkLabel.LinkClicked += (o, e) => System.Diagnostics.Process.Start("http://www.ellavan.com");
               longevityPanel.BringToFront();
            }
            else
            {
               Size = new Size(657, 142);
               deadlineLink.LinkClicked += (o, e) => System.Diagnostics.Process.Start("http://www.ellavan.com");
               deadlinePanel.BringToFront();
            }
         }
         else
            throw new NotImplementedException("Unknown licensing state");
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseMessageBox));
         this.okButton = new System.Windows.Forms.Button();
         this.noLicensePanel = new System.Windows.Forms.Panel();
         this.noLicenseLink = new System.Windows.Forms.LinkLabel();
         this.longevityPanel = new System.Windows.Forms.Panel();
         this.longevityLinkLabel = new System.Windows.Forms.LinkLabel();
         this.deadlinePanel = new System.Windows.Forms.Panel();
         this.deadlineLink = new System.Windows.Forms.LinkLabel();
         this.freewarePanel = new System.Windows.Forms.Panel();
         this.freewareLinkLabel = new System.Windows.Forms.LinkLabel();
         this.noLicensePanel.SuspendLayout();
         this.longevityPanel.SuspendLayout();
         this.deadlinePanel.SuspendLayout();
         this.freewarePanel.SuspendLayout();
         this.SuspendLayout();
         // 
         // okButton
         // 
         this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.okButton.BackColor = System.Drawing.SystemColors.Control;
         this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
         this.okButton.Location = new System.Drawing.Point(546, 71);
         this.okButton.Name = "okButton";
         this.okButton.Size = new System.Drawing.Size(83, 23);
         this.okButton.TabIndex = 0;
         this.okButton.Text = "OK";
         this.okButton.UseVisualStyleBackColor = true;
         this.okButton.Click += new EventHandler(OnCloseClick);
         // 
         // noLicensePanel
         // 
         this.noLicensePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.noLicensePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.noLicensePanel.BackColor = System.Drawing.SystemColors.Window;
         this.noLicensePanel.Controls.Add(this.noLicenseLink);
         this.noLicensePanel.Location = new System.Drawing.Point(0, 0);
         this.noLicensePanel.Name = "noLicensePanel";
         this.noLicensePanel.Size = new System.Drawing.Size(641, 65);
         this.noLicensePanel.TabIndex = 0;
         // 
         // noLicenseLink
         // 
         this.noLicenseLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.noLicenseLink.LinkArea = new System.Windows.Forms.LinkArea(120, 31);
         this.noLicenseLink.Location = new System.Drawing.Point(12, 22);
         this.noLicenseLink.Name = "noLicenseLink";
         this.noLicenseLink.Size = new System.Drawing.Size(617, 37);
         this.noLicenseLink.TabIndex = 1;
         this.noLicenseLink.TabStop = true;
         this.noLicenseLink.Text = "You have no valid Ellavan Inactive User Tracker license. Please update your Activ" +
    "eDirectory license using the \"Manage License\" option of Ellavan Change Reporter" +
    "s or contact www.ellavan.com for help.";
         this.noLicenseLink.UseCompatibleTextRendering = true;
         // 
         // longevityPanel
         // 
         this.longevityPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.longevityPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.longevityPanel.BackColor = System.Drawing.SystemColors.Window;
         this.longevityPanel.Controls.Add(this.longevityLinkLabel);
         this.longevityPanel.Location = new System.Drawing.Point(0, 0);
         this.longevityPanel.Name = "longevityPanel";
         this.longevityPanel.Size = new System.Drawing.Size(641, 65);
         this.longevityPanel.TabIndex = 1;
         // 
         // longevityLinkLabel
         // 
         this.longevityLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.longevityLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(118, 31);
         this.longevityLinkLabel.Location = new System.Drawing.Point(12, 22);
         this.longevityLinkLabel.Name = "longevityLinkLabel";
         this.longevityLinkLabel.Size = new System.Drawing.Size(617, 37);
         this.longevityLinkLabel.TabIndex = 1;
         this.longevityLinkLabel.TabStop = true;
         this.longevityLinkLabel.Text = "This is the Enterprise Auditor evaluation version. This product will stop working" +
    " after 30 days of use, or after 10,000 objects are detected in your environment." +
    " To purchase a license key, go to www.ellavan.com.";
         this.longevityLinkLabel.UseCompatibleTextRendering = true;
         // 
         // deadlinePanel
         // 
         this.deadlinePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.deadlinePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.deadlinePanel.BackColor = System.Drawing.SystemColors.Window;
         this.deadlinePanel.Controls.Add(this.deadlineLink);
         this.deadlinePanel.Location = new System.Drawing.Point(0, 0);
         this.deadlinePanel.Name = "deadlinePanel";
         this.deadlinePanel.Size = new System.Drawing.Size(641, 65);
         this.deadlinePanel.TabIndex = 2;
         // 
         // deadlineLink
         // 
         this.deadlineLink.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.deadlineLink.LinkArea = new System.Windows.Forms.LinkArea(142, 23);
         this.deadlineLink.Location = new System.Drawing.Point(12, 22);
         this.deadlineLink.Name = "deadlineLink";
         this.deadlineLink.Size = new System.Drawing.Size(617, 31);
         this.deadlineLink.TabIndex = 1;
         this.deadlineLink.TabStop = true;
         this.deadlineLink.Text = "This is the Enterprise Auditor evaluation version. This product will stop working" +
    " after the trial period expires. To purchase a license key, go to www.ellavan.co" +
    "m.";
         this.deadlineLink.UseCompatibleTextRendering = true;
         // 
         // freewarePanel
         // 
         this.freewarePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.freewarePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.freewarePanel.BackColor = System.Drawing.SystemColors.Window;
         this.freewarePanel.Controls.Add(this.freewareLinkLabel);
         this.freewarePanel.Location = new System.Drawing.Point(0, 0);
         this.freewarePanel.Name = "freewarePanel";
         this.freewarePanel.Size = new System.Drawing.Size(641, 65);
         this.freewarePanel.TabIndex = 3;
         // 
         // freewareLinkLabel
         // 
         this.freewareLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.freewareLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
         this.freewareLinkLabel.Location = new System.Drawing.Point(12, 22);
         this.freewareLinkLabel.Name = "freewareLinkLabel";
         this.freewareLinkLabel.Size = new System.Drawing.Size(617, 31);
         this.freewareLinkLabel.TabIndex = 1;
         this.freewareLinkLabel.Text = resources.GetString("freewareLinkLabel.Text");
         // 
         // LicenseMessageBox
         // 
         this.AcceptButton = this.okButton;
         this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.okButton;
         this.ClientSize = new System.Drawing.Size(641, 103);
         this.Controls.Add(this.longevityPanel);
         this.Controls.Add(this.deadlinePanel);
         this.Controls.Add(this.freewarePanel);
         this.Controls.Add(this.noLicensePanel);
         this.Controls.Add(this.okButton);
         this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "LicenseMessageBox";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "License Error";
         this.noLicensePanel.ResumeLayout(false);
         this.longevityPanel.ResumeLayout(false);
         this.deadlinePanel.ResumeLayout(false);
         this.freewarePanel.ResumeLayout(false);
         this.ResumeLayout(false);

      }
      #endregion

      void OnCloseClick(object sender, EventArgs e)
      {
         // okButton already carries DialogResult.OK. This handler also sets the result and calls
         // Close, so the form closes even when it was not shown with ShowDialog.
         this.DialogResult = DialogResult.OK;
         Close();
      }
   }
}
