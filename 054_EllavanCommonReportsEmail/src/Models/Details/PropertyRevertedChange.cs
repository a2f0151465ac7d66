namespace Ellavan.Common.Reports.Email.Models.Details
{
    /// <summary>
    /// Serialized under Details as the PropertyRevertedChange element: a property whose change was
    /// reverted, named by Name.
    /// </summary>
    public class PropertyRevertedChange : PropertyItem
    {
    }
}
