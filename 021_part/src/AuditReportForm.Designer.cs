using System;
using System.Windows.Forms;

/// <summary>
/// Reports for UI
/// </summary>
public sealed partial class AuditReportForm
{
    #region Data

    private System.Windows.Forms.RichTextBox richTextBox;
    private System.Windows.Forms.Button btnOk;

    // Required designer variable.
    private System.ComponentModel.IContainer components = null;
    #endregion

    #region Methods

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        this.richTextBox = new System.Windows.Forms.RichTextBox();
        this.btnOk = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // richTextBox
        // 
        this.richTextBox.Location = new System.Drawing.Point(12, 12);
        this.richTextBox.Name = "richTextBox";
        this.richTextBox.ReadOnly = true;
        this.richTextBox.Size = new System.Drawing.Size(441, 362);
        this.richTextBox.TabIndex = 0;
        this.richTextBox.TabStop = false;
        this.richTextBox.Text = Strings.ProgressDetailText();
        this.richTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.RichTextBox1_LinkClicked);
        // 
        // btnOk
        // 
        this.btnOk.Location = new System.Drawing.Point(378, 383);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 1;
        this.btnOk.Text = "&Close";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
        // 
        // AuditResult
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(465, 414);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.richTextBox);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AuditResult";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.ResumeLayout(false);
    }

    #endregion
}
