/*
 * Measures how large a string is when drawn in a font on a window's surface, then adds extra width
 * that grows with the font size.
 */
using System;
using System.Drawing;

internal sealed class TextMeasurer
{
    public static Size MeasureText(IntPtr handle, Font font, string text)
    {
        var stringFormat = new StringFormat();
        // The 9999 by 9999 layout box keeps ordinary text from wrapping, so the bounds of its
        // single range span the whole string.
        var rect = new RectangleF(0, 0, 9999, 9999);
        var range = new[] { new CharacterRange(0, text.Length) };
        using (Graphics graphics = Graphics.FromHwnd(handle))
        {
            stringFormat.SetMeasurableCharacterRanges(range);
            rect = graphics.MeasureCharacterRanges(text, font, rect, stringFormat)[0].GetBounds(graphics);
        }
        // An 8.25-point font gets 3 extra width units and a 16.5-point font gets 6; width and
        // height are then truncated to int.
        float tolerance = font.SizeInPoints / 8.25f * 3;
        return new Size((int)(rect.Width + tolerance), (int)rect.Height);
    }
}
