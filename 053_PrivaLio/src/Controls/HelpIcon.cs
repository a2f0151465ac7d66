using System.ComponentModel;
using System.Windows.Forms;

namespace PrivaLio.Controls
{
    /// <summary>
    /// A small help picture that shows its text as a tool tip when the mouse rests on it.
    /// </summary>
    public class HelpIcon : PictureBox
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private string _toolTipText = string.Empty;

        [DefaultValue("")]
        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value ?? string.Empty;
                _toolTip.SetToolTip(this, _toolTipText);
            }
        }

        /// <summary>
        /// Set by designer code; a picture has nothing to scroll.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoScroll { get; set; }
    }
}
