namespace Ellavan.Common.Reports.Email.Models.Details
{
    /// <summary>
    /// Base of the detail types a change item lists under Details; each subtype is written under
    /// its own element name.
    /// </summary>
    public abstract class DetailItem
    {
    }
}
