/*
 * A three-level state where None is zero, so it is the default value.
 */
namespace Ellavan.Common.Reports.Email.Models
{
    public enum CollectionState
    {
        None,
        Warning,
        Error
    }
}
