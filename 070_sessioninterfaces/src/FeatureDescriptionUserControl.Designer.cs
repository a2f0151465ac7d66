namespace sessioninterfaces
{
    partial class FeatureDescriptionUserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.AdvancedActionLinkLabel = new System.Windows.Forms.LinkLabel();
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // AdvancedActionLinkLabel
            // 
            this.AdvancedActionLinkLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this.AdvancedActionLinkLabel.Font = new System.Drawing.Font(ResourceLoader.ResolveString(520474391), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.AdvancedActionLinkLabel.LinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this.AdvancedActionLinkLabel.Location = new System.Drawing.Point(0, 0);
            this.AdvancedActionLinkLabel.Name = ResourceLoader.ResolveString(520480037);
            this.AdvancedActionLinkLabel.Size = new System.Drawing.Size(0, 0);
            this.AdvancedActionLinkLabel.TabIndex = 7;
            this.AdvancedActionLinkLabel.TabStop = true;
            this.AdvancedActionLinkLabel.Text = ResourceLoader.ResolveString(520480060);
            this.AdvancedActionLinkLabel.Visible = false;
            this.AdvancedActionLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AdvancedActionLinkLabel_LinkClicked);
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.AutoSize = true;
            this.DescriptionLabel.BackColor = System.Drawing.Color.Transparent;
            this.DescriptionLabel.Font = new System.Drawing.Font(ResourceLoader.ResolveString(520474391), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.DescriptionLabel.Location = new System.Drawing.Point(40, 0);
            this.DescriptionLabel.MaximumSize = new System.Drawing.Size(736, 0);
            this.DescriptionLabel.MinimumSize = new System.Drawing.Size(736, 0);
            this.DescriptionLabel.Name = ResourceLoader.ResolveString(520480015);
            this.DescriptionLabel.Size = new System.Drawing.Size(736, 15);
            this.DescriptionLabel.TabIndex = 6;
            this.DescriptionLabel.Text = ResourceLoader.ResolveString(520480024);
            // 
            // FeatureDescriptionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.AdvancedActionLinkLabel);
            this.Controls.Add(this.DescriptionLabel);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.Name = ResourceLoader.ResolveString(520480118);
            this.Size = new System.Drawing.Size(779, 31);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.LinkLabel AdvancedActionLinkLabel;
        private System.Windows.Forms.Label DescriptionLabel;
    }
}
