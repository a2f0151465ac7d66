/*
 * Builds styled variants of the system menu font once, at type initialization, then assigns those
 * shared Font objects to controls on request, and supplies two fixed widths.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class ControlFonts
{
    private static readonly Font menuFont;

    private static readonly Font boldFont;

    private static readonly Font italicFont;

    private static readonly Font regularFont;

    private static readonly Font underlineFont;

    /// <summary>
    /// Each variant is built from SystemFonts.MenuFont, so the variants share its family and size
    /// and differ only in style.
    /// </summary>
    static ControlFonts()
    {
        menuFont = SystemFonts.MenuFont;
        boldFont = new Font(SystemFonts.MenuFont, FontStyle.Bold);
        italicFont = new Font(SystemFonts.MenuFont, FontStyle.Italic);
        regularFont = new Font(SystemFonts.MenuFont, FontStyle.Regular);
        underlineFont = new Font(SystemFonts.MenuFont, FontStyle.Underline);
    }

    public static void ApplyBoldFont(Control control)
    {
        // Every control gets this same Font instance, so callers must not dispose it.
        control.Font = boldFont;
    }

    public static void ApplyItalicFont(Control control)
    {
        control.Font = italicFont;
    }

    public static void ApplyRegularFont(Control control)
    {
        control.Font = regularFont;
    }

    public static void ApplyUnderlineFont(Control control)
    {
        control.Font = underlineFont;
    }

    public static int GetWideWidth()
    {
        // 10 * 50 gives 500; the narrow width is 10 * 30, giving 300.
        return 10 * 50;
    }

    public static int GetNarrowWidth()
    {
        return 10 * 30;
    }
}
