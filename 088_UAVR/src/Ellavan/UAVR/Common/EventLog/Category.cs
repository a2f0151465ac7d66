/*
 * Event log categories; Common takes its value from CATEGORY_GENERAL.
 */
#nullable disable
namespace Ellavan.UAVR.Common.EventLog
{
    public enum Category
    {
        None,
        Common = NativeConstants.CATEGORY_GENERAL,
    }
}
