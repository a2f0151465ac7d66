using System;
using System.Drawing;
using System.Windows.Forms;

namespace sessioninterfaces
{
    /// <summary>
    /// Represents user control for application main form.
    /// Usually used as button for navigation between application modules
    /// </summary>
    public partial class FeatureUserControl : UserControl
    {
        /// <summary>
        /// Occurs when Navigation link label control has been clicked
        /// </summary>
        public event LinkLabelLinkClickedEventHandler FeatureLinkClicked;

        /// <summary>
        /// Occurs when user control image has been clicked
        /// </summary>
        public event EventHandler FeatureIconClicked;

        /// <summary>
        /// Sets union image for user control
        /// </summary>
        public Icon Image
        {
            // Builds a 24x24 icon to match the 24x24 picture box, then converts it to a bitmap for
            // display.
            set { FeatureImage.Image = new Icon(value, 24, 24).ToBitmap(); }
        }

        /// <summary>
        /// Gets or sets Navigation link label text
        /// </summary>
        public string Text
        {
            // Hides the inherited Text, so setting it changes only the link label and not the
            // control's own text.
            get { return FeatureLabel.Text; }
            set
            {
                FeatureLabel.Text = value;
                
            }
        }

        /// <summary>
        /// Gets or sets Text color of ExtendedLabel component
        /// </summary>
        public Color ExtendedTextColor
        {
            get { return ExtendendLabel.ForeColor; }
            set { ExtendendLabel.ForeColor = value; }
        }

        public LabelLinkView.LabelHoverStyle Style
        {
            get { return FeatureLabel.Style; }
            set
            {
                FeatureLabel.Style = value;
                // With the Custom style the hover cursor follows this control's cursor, so set
                // Cursor before Style for the change to take effect.
                if (value == LabelLinkView.LabelHoverStyle.Custom)
                    FeatureLabel.HoverCursor = this.Cursor;                
            }
        }
        /// <summary>
        /// Gets or sets ExtendedLabel component. Positioned right after Text.
        /// </summary>
        public string ExtendedText
        {
            get { return ExtendendLabel.Text; }
            set { ExtendendLabel.Text = value; }
        }

        /// <summary>
        /// Executes when FeatureLabel is clicked
        /// </summary>
        private void FeatureLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sender is this control, not the inner label, so handlers can tell which tile was
            // clicked.
            if (FeatureLinkClicked != null)
            {
                FeatureLinkClicked(this, e);
            }
        }

        /// <summary>
        /// Executes when FeatureIconClicked is clicked
        /// </summary>
        private void FeatureImage_Click(object sender, EventArgs e)
        {
            // Forwards icon clicks; with no subscriber nothing happens.
            if (FeatureIconClicked != null)
                FeatureIconClicked(this, e);
        }

        /// <summary>
        /// Keeps ExtendedLabel right after FeatureLabel
        /// </summary>
        private void FeatureLabel_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the note just after the title whenever the auto-sized title resizes; the minus
            // 4 pulls it back over the label's trailing padding so the two read as one line.
            ExtendendLabel.Left = FeatureLabel.Left + FeatureLabel.Width - 4;
        }

        /// <summary>
        /// Initializes a new instance of the FeatureUserControl class.
        /// </summary>
        public FeatureUserControl()
        {
            InitializeComponent();
        }
    }
}
