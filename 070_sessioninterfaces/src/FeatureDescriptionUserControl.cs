using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces
{
    /// <summary>
    /// Control to show some information about a feature. Able to produce Advanced setting link
    /// after text
    /// </summary>
    public partial class FeatureDescriptionUserControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender, so handlers get the control itself and not the inner
        /// link label.
        /// </summary>
        public event LinkLabelLinkClickedEventHandler AdvancedActionClicked;

        /// <summary>
        /// Get or set Feature advanced action link text
        /// </summary>
        public string AdvancedActionText
        {
            // The link starts hidden, so setting this text alone does not show it.
            get { return AdvancedActionLinkLabel.Text; }
            set { AdvancedActionLinkLabel.Text = value; }
        }

        /// <summary>
        /// Gets or sets Feature Description Text
        /// </summary>
        public string DescriptionText
        {
            get { return DescriptionLabel.Text; }
            set { DescriptionLabel.Text = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public FeatureDescriptionUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards the link click; with no subscriber the click does nothing.
        /// </summary>
        private void AdvancedActionLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (AdvancedActionClicked != null)
                AdvancedActionClicked(this, e);
        }
    }
}
