/*
 * User control that pairs a link label with a hidden, auto-sized picture box. Clicking the link
 * toggles the picture's visibility, changes the link text, resizes the control to fit, and raises
 * ChangeStatus with the new state. The state is kept in pictureStatus and changed only through
 * SetStatus, so callers can read PictureStatus but cannot set it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.EndConfigurationHelpInfo.Forms.Controls.HelpControls
{
    public class EndConfigurationHidePicture : UserControl
    {
        private PictureStatus pictureStatus;
        public event StatusEventHandler ChangeStatus;
        /// <summary>
        /// Collapsed size, with only the link row visible; it matches the designer size and is
        /// restored on every hide.
        /// </summary>
        private Size defaultSize = new Size(50, 15);
        private IContainer components;
        private LinkLabel linkHidePicture;
        private PictureBox picture;
        
        public EndConfigurationHidePicture()
        {
            InitializeComponent();
        }

        private void linkHidePicture_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ChangeVisualStatus();
        }

        private void ChangeVisualStatus()
        {
            if (PictureStatus == PictureStatus.Hide)
            {
                linkHidePicture.Text = "HREF_Hide";
                picture.Show();
                // Width follows the picture and height adds the picture to the link row; AutoSize
                // mode on the picture box makes its size track the assigned Image.
                Size = new Size(picture.Size.Width, defaultSize.Height + picture.Size.Height);
                SetStatus(PictureStatus.Show);
            }
            else
            {
                linkHidePicture.Text = "HREF_Show";
                picture.Hide();
                Size = defaultSize;
                SetStatus(PictureStatus.Hide);
            }

            // Raised after SetStatus, so handlers that read PictureStatus see the state that was
            // just applied.
            ChangeStatus?.Invoke(this, PictureStatus);
        }

        public PictureStatus PictureStatus
        {
            get { return pictureStatus; }
        }

        private void SetStatus(PictureStatus status)
        {
            this.pictureStatus = status;
        }

        public Image Image
        {
            get { return picture.Image; }
            set { picture.Image = value; }
        }
        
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
            this.linkHidePicture = new System.Windows.Forms.LinkLabel();
            this.picture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            this.SuspendLayout();
            this.linkHidePicture.AutoSize = true;
            this.linkHidePicture.Location = new System.Drawing.Point(-3, 0);
            this.linkHidePicture.Name = "linkHidePicture";
            this.linkHidePicture.Size = new System.Drawing.Size(49, 13);
            this.linkHidePicture.TabIndex = 0;
            this.linkHidePicture.TabStop = true;
            this.linkHidePicture.Text = "HREF_Show";
            this.linkHidePicture.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHidePicture_LinkClicked);
            this.picture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picture.Location = new System.Drawing.Point(0, 16);
            this.picture.Name = "picture";
            this.picture.Size = new System.Drawing.Size(0, 0);
            this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picture.TabIndex = 1;
            this.picture.TabStop = false;
            this.picture.Visible = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.picture);
            this.Controls.Add(this.linkHidePicture);
            this.Name = "ShowPicture";
            this.Size = new System.Drawing.Size(50, 15);
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
