using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.SRS
{
    public class ReportUploadFormBase : Form
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IContainer components;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProgressBar progressBar;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label descriptionLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label currentItemCaptionLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label currentItemLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Button actionButton;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TextBox errorTextBox;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label errorCaptionLabel;

        public ReportUploadFormBase()
        {
            InitializeComponent();
        }

        public event EventHandler OnCancel;

        protected void InitializeProgressBar(int count)
        {
            progressBar.Maximum = 0;
            progressBar.Maximum = count;
        }

        public string ErrorText
        {
            get
            {
                return errorTextBox.Text;
            }

            set
            {
                Height = 300;
                errorTextBox.Text = value;
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressBar.Value;
            }

            set
            {
                progressBar.Value = value;
            }
        }

        public ButtonType ButtonType
        {
            get
            {
                return (ButtonType)Enum.Parse(typeof(ButtonType), actionButton.Text);
            }

            set
            {
                actionButton.Text = value.ToString();
                if (value == ButtonType.Cancel)
                {
                    actionButton.DialogResult = DialogResult.Cancel;
                }
                else if (value == ButtonType.Close)
                {
                    actionButton.DialogResult = DialogResult.OK;
                }
            }
        }

        public string ProgressText
        {
            get
            {
                return currentItemLabel.Text;
            }

            set
            {
                currentItemLabel.Text = value;
            }
        }

        private void ActionButton_Click(object sender, EventArgs e)
        {
            if (ButtonType == ButtonType.Cancel && OnCancel != null)
            {
                OnCancel(this, EventArgs.Empty);
            }
            else if (ButtonType == ButtonType.Close)
            {
                Close();
            }
        }

        public string Description
        {
            get
            {
                return descriptionLabel.Text;
            }

            set
            {
                descriptionLabel.Text = value;
            }
        }

        private void ReportUploadFormBase_FormClosed(object sender, FormClosedEventArgs e)
        {
            DialogResult = actionButton.DialogResult;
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
            progressBar = new ProgressBar();
            descriptionLabel = new Label();
            currentItemCaptionLabel = new Label();
            currentItemLabel = new Label();
            actionButton = new Button();
            errorTextBox = new TextBox();
            errorCaptionLabel = new Label();
            SuspendLayout();
            progressBar.Location = new System.Drawing.Point(15, 59);
            progressBar.Name = StringLookup.hg(284455804);
            progressBar.Size = new System.Drawing.Size(308, 23);
            progressBar.Step = 1;
            progressBar.TabIndex = 0;
            descriptionLabel.AutoSize = true;
            descriptionLabel.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            descriptionLabel.Location = new System.Drawing.Point(12, 9);
            descriptionLabel.Name = StringLookup.hg(284481580);
            descriptionLabel.Size = new System.Drawing.Size(262, 15);
            descriptionLabel.TabIndex = 1;
            descriptionLabel.Text = StringLookup.hg(284455790);
            currentItemCaptionLabel.AutoSize = true;
            currentItemCaptionLabel.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            currentItemCaptionLabel.Location = new System.Drawing.Point(12, 32);
            currentItemCaptionLabel.Name = StringLookup.hg(284479762);
            currentItemCaptionLabel.Size = new System.Drawing.Size(84, 15);
            currentItemCaptionLabel.TabIndex = 2;
            currentItemCaptionLabel.Text = StringLookup.hg(284456129);
            currentItemLabel.AutoEllipsis = true;
            currentItemLabel.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            currentItemLabel.Location = new System.Drawing.Point(102, 32);
            currentItemLabel.Name = StringLookup.hg(284455735);
            currentItemLabel.Size = new System.Drawing.Size(221, 21);
            currentItemLabel.TabIndex = 3;
            actionButton.DialogResult = DialogResult.Cancel;
            actionButton.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            actionButton.Location = new System.Drawing.Point(133, 94);
            actionButton.Name = StringLookup.hg(284481628);
            actionButton.Size = new System.Drawing.Size(75, 23);
            actionButton.TabIndex = 4;
            actionButton.Text = StringLookup.hg(284477287);
            actionButton.UseVisualStyleBackColor = true;
            actionButton.Click += ActionButton_Click;
            errorTextBox.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            errorTextBox.Location = new System.Drawing.Point(15, 153);
            errorTextBox.Multiline = true;
            errorTextBox.Name = StringLookup.hg(284455705);
            errorTextBox.ReadOnly = true;
            errorTextBox.ScrollBars = ScrollBars.Vertical;
            errorTextBox.Size = new System.Drawing.Size(308, 104);
            errorTextBox.TabIndex = 5;
            errorCaptionLabel.AutoSize = true;
            errorCaptionLabel.Font = new System.Drawing.Font(StringLookup.hg(284481837), 9f);
            errorCaptionLabel.Location = new System.Drawing.Point(15, 134);
            errorCaptionLabel.Name = StringLookup.hg(284455687);
            errorCaptionLabel.Size = new System.Drawing.Size(73, 15);
            errorCaptionLabel.TabIndex = 6;
            errorCaptionLabel.Text = StringLookup.hg(284456173);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(337, 127);
            Controls.Add(errorCaptionLabel);
            Controls.Add(errorTextBox);
            Controls.Add(actionButton);
            Controls.Add(currentItemLabel);
            Controls.Add(currentItemCaptionLabel);
            Controls.Add(descriptionLabel);
            Controls.Add(progressBar);
            Font = new System.Drawing.Font(StringLookup.hg(284481837), 8.25f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringLookup.hg(284456111);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = StringLookup.hg(284443923);
            base.FormClosed += ReportUploadFormBase_FormClosed;
            ResumeLayout(performLayout: false);
            PerformLayout();
        }
    }
}
