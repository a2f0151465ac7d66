/*
 * A non-focusable control that draws its text centred and sizes itself to that text through
 * TextMeasurer, measuring again whenever the font changes. Each repaint picks one of two paths:
 * PaintManaged uses only GDI+ brushes, and PaintThemed combines NativeMethods calls on a device
 * context with GDI+ text drawing. The highlighted flag and Enabled choose the colours on both
 * paths. The managedPaint flag forces the GDI+ path.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

internal sealed class ThemedLabel : Control
{
    /// <summary>
    /// Changed only through SetHighlighted, which also repaints; this flag affects colours only
    /// while the control is enabled.
    /// </summary>
    private bool highlighted;
    /// <summary>
    /// Read by OnPaint; when true, PaintManaged runs even where the themed path would be used.
    /// </summary>
    private bool managedPaint;

    public ThemedLabel()
    {
        BackColor = Color.FromKnownColor(KnownColor.Window);
        Font = DefaultFont;
        TabStop = false;
        Text = ResourceLoader.ResolveString(520471174);
        // MeasureSize reads Handle, so the window handle is already created here in the
        // constructor.
        Size = MeasureSize();


        // With UserPaint, AllPaintingInWmPaint and DoubleBuffer set, background erasing is skipped
        // and all drawing goes through OnPaint into an off-screen buffer; ResizeRedraw repaints
        // the whole control on every resize.
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.DoubleBuffer, true);
        SetStyle(ControlStyles.ResizeRedraw, true);
    }

    public bool ShouldUseManagedPaint()
    {
        return managedPaint;
    }

    /// <summary>
    /// This does not invalidate, so the new painting mode appears only at the next repaint.
    /// </summary>
    public void SetManagedPaint(bool blend)
    {
        managedPaint = blend;
    }

    public bool IsHighlighted()
    {
        return highlighted;
    }

    public void SetHighlighted(bool blended)
    {
        highlighted = blended;
        this.Invalidate();
    }

    /// <summary>
    /// When the font differs, assigning Font already runs OnFontChanged and resizes; the explicit
    /// measure also covers an unchanged font.
    /// </summary>
    public void SetFont(Font font)
    {
        Font = font;
        Size = MeasureSize();
    }

    public override string ToString()
    {
        return Text;
    }

    protected override void OnFontChanged(EventArgs e)
    {
        Size = MeasureSize();
        Invalidate();
    }

    /// <summary>
    /// The width includes TextMeasurer's font-scaled margin, so the control is a little wider than
    /// the bare text.
    /// </summary>
    private Size MeasureSize()
    {
        return TextMeasurer.MeasureText(Handle, Font, Text);
    }

    /// <summary>
    /// Enabled and highlighted on a Window background gives a Control background and WindowText
    /// text; an enabled control otherwise uses its own colours. A disabled control turns a Window
    /// background into Control, and keeps ForeColor only when that is the Control known colour,
    /// otherwise using GrayText.
    /// </summary>
    protected void PaintManaged(PaintEventArgs e)
    {
        SolidBrush bgBrush = null;
        SolidBrush fgBrush = null;

        if (Enabled)
        {
            if (IsHighlighted())
            {
                if (BackColor.ToKnownColor() == KnownColor.Window)
                {
                    bgBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
                    fgBrush = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
                }
                else
                {
                    bgBrush = new SolidBrush(BackColor);
                    fgBrush = new SolidBrush(ForeColor);
                }
            }
            else
            {
                bgBrush = new SolidBrush(BackColor);
                fgBrush = new SolidBrush(ForeColor);
            }
        }
        else
        {
            if (BackColor.ToKnownColor() == KnownColor.Window)
            {
                bgBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
            }
            else
            {
                bgBrush = new SolidBrush(BackColor);
            }

            if (ForeColor.ToKnownColor() == KnownColor.Control)
            {
                fgBrush = new SolidBrush(ForeColor);
            }
            else
            {
                fgBrush = new SolidBrush(Color.FromKnownColor(KnownColor.GrayText));
            }
        }

        // Each brush is disposed right after its single use.
        using (bgBrush)
        {
            e.Graphics.FillRectangle(bgBrush, ClientRectangle);
        }

        // Only horizontal centring is set; the line alignment stays at its default.
        var textFormat = new StringFormat();
        textFormat.Alignment = StringAlignment.Center;
        using (fgBrush)
        {
            e.Graphics.DrawString(Text, Font, fgBrush, ClientRectangle, textFormat);
        }
    }
    
    protected void PaintThemed(PaintEventArgs e)
    {
        Rectangle bounds;
        bounds = ClientRectangle;
        NativeMethods.NativeRect ps = new NativeMethods.NativeRect();
        ps.po = bounds.Left;
        ps.pp = bounds.Top;
        ps.pq = bounds.Right;
        ps.pr = bounds.Bottom;
        // While the HDC is held, GDI+ drawing on this Graphics is not possible. The non-Window
        // branch therefore releases it around FillRectangle and then takes it again, so the single
        // ReleaseHdc below always has a handle to give back.
        IntPtr hdc = e.Graphics.GetHdc();
        if (BackColor.ToKnownColor() == KnownColor.Window)
        {
            // For a Window background, enabled and not highlighted takes the first native branch
            // and every other state takes the second. Each non-zero handle from NativeMethods.ow
            // is passed to NativeMethods.oo afterwards.
            if (Enabled & !IsHighlighted())
            {
                IntPtr tvcomctl32dll = NativeMethods.ow(Handle, ResourceLoader.ResolveString(520475455));
                NativeMethods.DrawThemeOptions options = new NativeMethods.DrawThemeOptions();
                options.oz = (uint)Marshal.SizeOf<NativeMethods.DrawThemeOptions>(options);
                options.pa = 4;
                NativeMethods.oq(tvcomctl32dll, hdc, 1, 1, ref ps, ref options);
                if (IntPtr.Zero != tvcomctl32dll)
                    NativeMethods.oo(tvcomctl32dll);
            }
            else
            {
                IntPtr theme = NativeMethods.ow(Handle, ResourceLoader.ResolveString(520475396));
                IntPtr bgBrush = NativeMethods.ot(theme, 15);
                NativeMethods.oy(hdc, ref ps, bgBrush);
                if (IntPtr.Zero != bgBrush)
                {
                    NativeMethods.oh(bgBrush);
                }
                if (IntPtr.Zero != theme)
                {
                    NativeMethods.oo(theme);
                }
            }
        }
        else
        {
            e.Graphics.ReleaseHdc(hdc);
            using (var bgBrush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(bgBrush, ClientRectangle);
            }
            hdc = e.Graphics.GetHdc();
        }
        e.Graphics.ReleaseHdc(hdc);

        // Enabled with a ForeColor other than WindowText builds the value from ForeColor's R, G
        // and B. Otherwise it comes from NativeMethods.os with 6 when enabled or 16 when disabled.
        uint _textColor = 0;
        if (Enabled)
        {
            if (ForeColor.ToKnownColor() != KnownColor.WindowText)
            {
                _textColor = NativeMethods.ol(ForeColor.R, ForeColor.G, ForeColor.B);
            }
            else
            {
                IntPtr tvextdllColorref = NativeMethods.ow(Handle, ResourceLoader.ResolveString(520475396));
                _textColor = NativeMethods.os(tvextdllColorref, 6);
                if (IntPtr.Zero != tvextdllColorref)
                {
                    NativeMethods.oo(tvextdllColorref);
                    tvextdllColorref = IntPtr.Zero;
                }
            }
        }
        else
        {
            IntPtr tvextdllColorref = NativeMethods.ow(Handle, ResourceLoader.ResolveString(520475396));
            _textColor = NativeMethods.os(tvextdllColorref, 16);
            if (IntPtr.Zero != tvextdllColorref)
            {
                NativeMethods.oo(tvextdllColorref);
                tvextdllColorref = IntPtr.Zero;
            }
        }

        // The three parts returned here form an opaque Color for the GDI+ text brush.
        var r = NativeMethods.oi(_textColor);
        var g = NativeMethods.oj(_textColor);
        var b = NativeMethods.ok(_textColor);

        var textFormat = new StringFormat();
        textFormat.Alignment = StringAlignment.Center;
        using (var fgBrush = new SolidBrush(Color.FromArgb(r, g, b)))
        {
            e.Graphics.DrawString(Text, Font, fgBrush, ClientRectangle, textFormat);
        }
    }

    /// <summary>
    /// GDI+ painting is used in design mode, when NativeMethods.ox returns false, or when
    /// managedPaint is set; otherwise themed painting runs. base.OnPaint comes afterwards, so Paint
    /// handlers draw on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        bool supported = NativeMethods.ox();

        if (DesignMode || !supported || supported && ShouldUseManagedPaint())
        {
            PaintManaged(e);
        }
        else
        {
            PaintThemed(e);
        }
        // Rise On Paint Event for Derived Classes
        base.OnPaint(e);
    }
}
