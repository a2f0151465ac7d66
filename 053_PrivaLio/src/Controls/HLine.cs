using System.Windows.Forms;

namespace PrivaLio.Controls
{
    /// <summary>
    /// A horizontal separator: an etched line the height the designer gives it (2 pixels).
    /// </summary>
    public class HLine : Label
    {
        public HLine()
        {
            AutoSize = false;
            BorderStyle = BorderStyle.Fixed3D;
        }
    }
}
