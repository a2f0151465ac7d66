namespace SCMLib.Mail
{
    /// <summary>
    /// The form of a notification mail: the HTML body, or the HTML body with a link to download the data.
    /// </summary>
    public enum XSLTPackType
    {
        Html,
        HtmlWithDownloadLink
    }
}
