namespace PrivaLio.EndConfigurationHelpInfo.Forms.Controls.HelpControls
{
    /// <summary>
    /// Whether the help picture is shown or collapsed to its link.
    /// </summary>
    public enum PictureStatus
    {
        Hide,
        Show
    }

    public delegate void StatusEventHandler(object sender, PictureStatus status);
}
