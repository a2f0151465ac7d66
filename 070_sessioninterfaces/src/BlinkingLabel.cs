using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace sessioninterfaces
{
    /// <summary>
    /// Type of blinking LinkLabel
    /// </summary>
    /// <see cref="System.Windows.Forms.LinkLabel"/>
    [DesignTimeVisible(true)]
    public class BlinkingLabel : LinkLabel
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public BlinkingLabel()
        {
            this.BackColor = this.BlinkColor;
            this.BlinkTimer.Interval = 300;
            this.BlinkTimer.Tick += new EventHandler(BlinkTick);
        }
        /// <summary>
        /// Inner timer
        /// </summary>
        Timer BlinkTimer = new Timer();
        /// <summary>
        /// Timer's interval
        /// </summary>
        public int Interval
        {
            get{ return BlinkTimer.Interval; }
            set{ BlinkTimer.Interval = value; }
        }
        /// <summary>
        /// Primary color of label
        /// </summary>
        Color _BlinkColor = SystemColors.Control;
        /// <summary>
        /// Access point for primary color
        /// </summary>
        public Color BlinkColor
        {
            get { return _BlinkColor; }
            set { _BlinkColor = value; }
        }
        /// <summary>
        /// Secondary color of label
        /// </summary>
        Color _BlinkColorAlt = Color.LightPink;
        /// <summary>
        /// Access point for secondary color
        /// </summary>
        public Color BlinkColorAlt
        {
            get { return _BlinkColorAlt; }
            set { _BlinkColorAlt = value; }
        }
        /// <summary>
        /// Start blinking timer
        /// </summary>
        public void Start()
        {
            BlinkTimer.Start();
        }
        /// <summary>
        /// Stop blinking timer
        /// </summary>
        public void Stop()
        {
            BlinkTimer.Stop();
        }
        /// <summary>
        /// Timer's event handler
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event data</param>
        void BlinkTick(object sender, EventArgs e)
        {
            this. BackColor = this.BackColor == _BlinkColor ? _BlinkColorAlt : _BlinkColor;
        }
    }
}
