using System.Drawing;

namespace sessioninterfaces
{
    /// <summary>
    /// Shared font and colour settings used by the dialogs.
    /// </summary>
    public static class UISettings
    {
        /// <summary>
        /// A new Font is built on every read, so the caller owns it and should dispose it.
        /// </summary>
        public static Font Font
        {
            // Charset 204 sets the Cyrillic code page for the font.
            get { return new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204))); }
        }
        public static Font FontBold
        {
            get { return new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204))); }
        }

        public static Color Color
        {
            // This is opaque, with red 0, green 102 and blue 204.
            get { return Color.FromArgb(0, 102, 204); }
        }
    }
}
