namespace Ellavan.Common.Reports.Email.Models.Details
{
    /// <summary>
    /// Serialized under Details as the PropertyNameChange element: a property named by Name whose
    /// name changed.
    /// </summary>
    public class PropertyNameChange : PropertyItem
    {
    }
}
