/*
 * Trace levels from Off (0) to Debug (5), so levels can be compared by their numbers.
 */
namespace Ellavan.IUT.Library
{
    public enum RichTraceLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
        Debug = 5
    }
}
