namespace PrivaLio.EndConfigurationHelpInfo
{
    /// <summary>
    /// Kind of help dialog.
    /// </summary>
    public enum HelpDialogType
    {
    }
}
