/*
 * Shows a modal warning dialog with an icon, a link label and a read-only rich text box. The
 * constructor builds the controls and sets the warning icon. AboutBox then fills in the label and
 * text, picks the label's link range by edition, and blocks in ShowDialog until the Close button
 * or Enter dismisses the dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Ellavan.PELVEVO.SessionInterfaces;
using FSCRLib;

public sealed class ErrorDialog : Form
{
    public ErrorDialog()
    {
        this.InitializeComponent();
        // This runs after InitializeComponent, because the picture box exists only once that
        // method has created it.
        this.CDpictureBox1.Image = SystemIcons.Warning.ToBitmap();
    }

    public void AboutBox(string sAddtlInfo, string sRTBtext, bool bFlag)
    {
        if (bFlag)
        {
            this.CDlinkLabel1.LinkArea = new LinkArea(121, 182);
        }

        if (Globals.Edition.Equals(EditionType.General))
        {
            CDlinkLabel1.LinkArea = new LinkArea(102, 32);
        }
        else
        {
            CDlinkLabel1.LinkArea = new LinkArea(191, 343);
        }

        CDlinkLabel1.Text = sAddtlInfo;
        // Clearing first drops text from any earlier call, so only this call's text shows.
        CDrichTextBox1.Clear();
        CDrichTextBox1.ReadOnly = true;
        // With URL detection off, addresses in the text stay plain text and do not become links.
        CDrichTextBox1.DetectUrls = false;
        CDrichTextBox1.AppendText(sRTBtext);
        // Puts the caret at the start, so the view opens at the top of the text.
        CDrichTextBox1.SelectionStart = 0;
        ShowDialog();
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Any exception from Process.Start is swallowed, so a failed launch leaves the dialog open
        // and working.
        try
        {
            Process.Start("http://www.ellavan.com");
        }
        catch { }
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
        this.CDrichTextBox1 = new System.Windows.Forms.RichTextBox();
        this.CDButton1 = new System.Windows.Forms.Button();
        this.CDpictureBox1 = new System.Windows.Forms.PictureBox();
        this.CDlinkLabel1 = new System.Windows.Forms.LinkLabel();
        this.CDlabel1 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.CDpictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // CDrichTextBox1
        // 
        this.CDrichTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CDrichTextBox1.BackColor = System.Drawing.SystemColors.ScrollBar;
        this.CDrichTextBox1.Location = new System.Drawing.Point(12, 91);
        this.CDrichTextBox1.Name = "CDrichTextBox1";
        this.CDrichTextBox1.Size = new System.Drawing.Size(388, 167);
        this.CDrichTextBox1.TabIndex = 0;
        this.CDrichTextBox1.Text = BrowseTexts.hs();
        // 
        // CDButton1
        // 
        this.CDButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CDButton1.Location = new System.Drawing.Point(325, 264);
        this.CDButton1.Name = "CDButton1";
        this.CDButton1.Size = new System.Drawing.Size(75, 23);
        this.CDButton1.TabIndex = 1;
        this.CDButton1.Text = "Close";
        this.CDButton1.UseVisualStyleBackColor = true;
        this.CDButton1.Click += new System.EventHandler(delegate(Object sender, EventArgs args)
        {
            this.Close();
        }
        );
        // 
        // CDpictureBox1
        // 
        this.CDpictureBox1.Location = new System.Drawing.Point(12, 12);
        this.CDpictureBox1.Name = "CDpictureBox1";
        this.CDpictureBox1.Size = new System.Drawing.Size(32, 32);
        this.CDpictureBox1.TabIndex = 3;
        this.CDpictureBox1.TabStop = false;
        // 
        // CDlinkLabel1
        // 
        this.CDlinkLabel1.Location = new System.Drawing.Point(50, 12);
        this.CDlinkLabel1.Name = "CDlinkLabel1";
        this.CDlinkLabel1.Size = new System.Drawing.Size(350, 60);
        this.CDlinkLabel1.TabIndex = 3;
        this.CDlinkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
        // 
        // CDlabel1
        // 
        this.CDlabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CDlabel1.AutoSize = true;
        this.CDlabel1.Location = new System.Drawing.Point(9, 72);
        this.CDlabel1.Name = "CDlabel1";
        this.CDlabel1.Size = new System.Drawing.Size(83, 13);
        this.CDlabel1.TabIndex = 5;
        this.CDlabel1.Text = "About Collector:";
        // 
        // ErrorDialog
        // 
        this.AcceptButton = this.CDButton1;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(412, 294);
        this.Controls.Add(this.CDlabel1);
        this.Controls.Add(this.CDlinkLabel1);
        this.Controls.Add(this.CDpictureBox1);
        this.Controls.Add(this.CDButton1);
        this.Controls.Add(this.CDrichTextBox1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CollectorAbout";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Ellavan File System Auditor";
        ((System.ComponentModel.ISupportInitialize)(this.CDpictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private System.Windows.Forms.RichTextBox CDrichTextBox1;
    private System.Windows.Forms.Button CDButton1;
    private System.Windows.Forms.PictureBox CDpictureBox1;
    private System.Windows.Forms.LinkLabel CDlinkLabel1;
    private System.Windows.Forms.Label CDlabel1;
    private System.ComponentModel.IContainer components = null;
}
