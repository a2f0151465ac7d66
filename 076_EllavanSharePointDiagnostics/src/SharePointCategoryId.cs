namespace Ellavan.SharePoint.Diagnostics
{
    /// <summary>
    /// Specifies the identifier of SharePoint logging category.
    /// </summary>
    public enum SharePointCategoryId
    {
        /// <summary>
        /// The SharePoint Auditing category.
        /// </summary>
        Spa = 1
    }
}
