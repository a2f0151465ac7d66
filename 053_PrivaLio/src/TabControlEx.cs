/*
 * A TabControl that enlarges the rectangle passed with each TCM_ADJUSTRECT message by per-side
 * offsets before the native control handles it, which changes the margins around the tab pages.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PrivaLio;

namespace PrivaLio
{
    /// <summary>
    /// Encapsulates simple trick to stretch Tab control sides.
    /// Set TabControlEx.Offsets property to allocate space for side offsets.
    /// </summary>
    public class TabControlEx: TabControl // System.Windows.Forms.TabControl
    {
        /// <summary>
        /// Per-side amounts in pixels; Left and Top are subtracted and Right and Bottom added.
        /// </summary>
        RECT offsets;

        /// <summary>
        /// With these defaults a rect from 10,10 to 100,100 becomes 6,8 to 104,104.
        /// </summary>
        public TabControlEx()
        {
            offsets.Left = 4;
            offsets.Right = 4;
            offsets.Top = 2;
            offsets.Bottom = 4;
        }

        public TabControlEx(RECT offsets)
        {
            this.offsets=offsets;
        }

        public RECT Offsets
        {
            get { return this.offsets; }
            set { this.offsets = value; }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x1328) // TCM_ADJUSTRECT
            {
                RECT rc = (RECT)m.GetLParam(typeof(RECT));

                rc.Left = rc.Left - offsets.Left;
                rc.Right = rc.Right + offsets.Right;
                rc.Top = rc.Top - offsets.Top;
                rc.Bottom = rc.Bottom + offsets.Bottom;

                // Writes the rect back into the message buffer so that base.WndProc works on the
                // enlarged values.
                Marshal.StructureToPtr(rc, m.LParam, true);
            }
            base.WndProc(ref m);
        }
    }
}
