/*
 * Draws a strip docked to the top of its parent, 64 pixels high, with a logo on the left and a
 * headline filling the rest of the width. The constructor builds the child controls and then sets
 * a default logo. HeadlineText and PageLogo read and write the label and picture box directly,
 * with no copy kept here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PrivaLio.WizardFramework
{
    public class HeaderBanner : Control
    {
        private Label _headlineLabel;
        private PictureBox _pageLogoPictureBox;

        /// <summary>
        /// Constructor
        /// </summary>
        public HeaderBanner()
        {
            // -- Init
            InitializeComponent();
            // Must run after InitializeComponent, because PageLogo writes to _pageLogoPictureBox,
            // which is null until then.
            InitializeDefaults();
        }
        private void InitializeDefaults()
        {
            // -- Default Logo
            PageLogo = ButtonLabels.ui();
        }
        /// <summary>
        /// Disposing
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// The label is added before the picture box, so the Left-docked logo is laid out first and
        /// the Fill-docked label gets only the width left over; equal minimum and maximum heights
        /// of 64 fix the height, while a width of 0 leaves the width unlimited.
        /// </summary>
        private void InitializeComponent()
        {
            this._pageLogoPictureBox = new System.Windows.Forms.PictureBox();
            this._headlineLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._pageLogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _pageLogoPictureBox
            // 
            this._pageLogoPictureBox.BackColor = System.Drawing.SystemColors.Window;
            this._pageLogoPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this._pageLogoPictureBox.InitialImage = null;
            this._pageLogoPictureBox.Location = new System.Drawing.Point(0, 0);
            this._pageLogoPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this._pageLogoPictureBox.Name = "_pageLogoPictureBox";
            this._pageLogoPictureBox.Padding = new System.Windows.Forms.Padding(12, 8, 0, 0);
            this._pageLogoPictureBox.Size = new System.Drawing.Size(64, 64);
            this._pageLogoPictureBox.TabIndex = 0;
            this._pageLogoPictureBox.TabStop = false;
            // 
            // _headlineLabel
            // 
            this._headlineLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._headlineLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this._headlineLabel.ForeColor = System.Drawing.Color.Black;
            this._headlineLabel.Location = new System.Drawing.Point(64, 0);
            this._headlineLabel.Margin = new System.Windows.Forms.Padding(0);
            this._headlineLabel.Name = "_headlineLabel";
            this._headlineLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 4);
            this._headlineLabel.Size = new System.Drawing.Size(-64, 64);
            this._headlineLabel.TabIndex = 1;
            this._headlineLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // HeaderBanner
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this._headlineLabel);
            this.Controls.Add(this._pageLogoPictureBox);
            this.Dock = System.Windows.Forms.DockStyle.Top;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MaximumSize = new System.Drawing.Size(0, 64);
            this.MinimumSize = new System.Drawing.Size(0, 64);
            this.Size = new System.Drawing.Size(0, 64);
            ((System.ComponentModel.ISupportInitialize)(this._pageLogoPictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        protected override void OnSystemColorsChanged(EventArgs e)
        {
            base.OnSystemColorsChanged(e);
        }

        // -- Public access methods / properties for the Headline Banner ----
        /// <summary>
        /// Gets/Sets the Headline that appears in the HeaderBanner
        /// </summary>
        public string HeadlineText
        {
            get
            {
                return _headlineLabel.Text;
            }
            set
            {
                this._headlineLabel.Text = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Page Logo that appears in the HeaderBanner
        /// </summary>
        public Bitmap PageLogo
        {
            get
            {
                // The cast holds because PageLogo's setter is the only place here that assigns the
                // image; an empty picture box returns null.
                return (Bitmap)_pageLogoPictureBox.Image;
            }
            set
            {
                this._pageLogoPictureBox.Image = value;
            }
        }
    }
}
