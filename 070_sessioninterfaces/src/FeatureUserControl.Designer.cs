namespace sessioninterfaces
{
    partial class FeatureUserControl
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
            this.FeatureImage = new System.Windows.Forms.PictureBox();
            this.ExtendendLabel = new System.Windows.Forms.Label();
            this.FeatureLabel = new LabelLinkView();
            ((System.ComponentModel.ISupportInitialize)(this.FeatureImage)).BeginInit();
            this.SuspendLayout();
            // 
            // FeatureImage
            // 
            this.FeatureImage.Location = new System.Drawing.Point(0, 2);
            this.FeatureImage.Margin = new System.Windows.Forms.Padding(0);
            this.FeatureImage.Name = ResourceLoader.ResolveString(520480082);
            this.FeatureImage.Size = new System.Drawing.Size(24, 24);
            this.FeatureImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.FeatureImage.TabIndex = 0;
            this.FeatureImage.TabStop = false;
            this.FeatureImage.Click += new System.EventHandler(this.FeatureImage_Click);
            // 
            // ExtendendLabel
            // 
            this.ExtendendLabel.AutoSize = true;
            this.ExtendendLabel.Font = new System.Drawing.Font(ResourceLoader.ResolveString(520474391), 9F);
            this.ExtendendLabel.ForeColor = System.Drawing.Color.FromArgb(241, 58, 121);
            this.ExtendendLabel.Location = new System.Drawing.Point(108, -2);
            this.ExtendendLabel.Name = ResourceLoader.ResolveString(520480430);
            this.ExtendendLabel.Size = new System.Drawing.Size(0, 15);
            this.ExtendendLabel.TabIndex = 3;
            // 
            // FeatureLabel
            // 
            this.FeatureLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this.FeatureLabel.AutoSize = true;
            this.FeatureLabel.Font = new System.Drawing.Font(ResourceLoader.ResolveString(520474391), 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FeatureLabel.HoverCursor = null;
            this.FeatureLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.FeatureLabel.LinkColor = System.Drawing.Color.FromArgb(0, 102, 204);
            this.FeatureLabel.Location = new System.Drawing.Point(39, 0);
            this.FeatureLabel.Name = ResourceLoader.ResolveString(520480399);
            this.FeatureLabel.Size = new System.Drawing.Size(99, 20);
            this.FeatureLabel.Style = LabelLinkView.LabelHoverStyle.LabelStyle;
            this.FeatureLabel.TabIndex = 1;
            this.FeatureLabel.TabStop = true;
            this.FeatureLabel.Text = ResourceLoader.ResolveString(520480411);
            this.FeatureLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.FeatureLabel_LinkClicked);
            this.FeatureLabel.SizeChanged += new System.EventHandler(this.FeatureLabel_SizeChanged);
            // 
            // FeatureUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.FeatureImage);
            this.Controls.Add(this.ExtendendLabel);
            this.Controls.Add(this.FeatureLabel);
            this.Font = new System.Drawing.Font(ResourceLoader.ResolveString(520474350), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = ResourceLoader.ResolveString(520480488);
            this.Size = new System.Drawing.Size(142, 30);
            ((System.ComponentModel.ISupportInitialize)(this.FeatureImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox FeatureImage;
        private LabelLinkView FeatureLabel;
        private System.Windows.Forms.Label ExtendendLabel;
    }
}
