/// <summary>
/// Exposes seven properties inherited from the WinForms Control class as explicit Get/Set method
/// pairs. Each getter returns the base property, and each setter assigns it directly. There is no
/// extra state and no checking, so any validation, change events or repainting come from Control's
/// own property setters. The class is abstract, so it is used only through derived controls.
/// </summary>
public abstract class StyledControlBase : System.Windows.Forms.Control
{
    public string GetText()
    {
        return this.Text;
    }
    public void SetText(string _Text)
    {
        this.Text = _Text;
    }
    public bool GetTabStop()
    {
        return this.TabStop;
    }
    public void SetTabStop(bool _TabStop)
    {
        this.TabStop = _TabStop;
    }
    public System.Drawing.Color GetBackColor()
    {
        return this.BackColor;
    }
    public void SetBackColor(System.Drawing.Color _BackColor)
    {
        this.BackColor = _BackColor;
    }
    public System.Drawing.Image GetBackgroundImage()
    {
        return this.BackgroundImage;
    }
    public void SetBackgroundImage(System.Drawing.Image _BackgroundImage)
    {
        this.BackgroundImage = _BackgroundImage;
    }
    public System.Windows.Forms.RightToLeft GetRightToLeft()
    {
        return this.RightToLeft;
    }
    public void SetRightToLeft(System.Windows.Forms.RightToLeft _RightToLeft_v1)
    {
        this.RightToLeft = _RightToLeft_v1;
    }
    public bool GetEnabled()
    {
        return this.Enabled;
    }
    public void SetEnabled(bool _Enabled_v1)
    {
        this.Enabled = _Enabled_v1;
    }
    public System.Windows.Forms.ImeMode GetImeMode()
    {
        return this.ImeMode;
    }
    public void SetImeMode(System.Windows.Forms.ImeMode _ImeMode_v1)
    {
        this.ImeMode = _ImeMode_v1;
    }
}
