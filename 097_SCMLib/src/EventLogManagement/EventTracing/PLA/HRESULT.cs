/*
 * Holds two named HRESULT codes as signed ints, comparable with COMException.ErrorCode.
 */
namespace SCMLib.EventLogManagement.EventTracing.PLA
{
    internal class HRESULT
    {
        internal static readonly int ERROR_WMI_GUID_NOT_FOUND = unchecked((int)0x80071068);
        internal static readonly int ERROR_WMI_INSTANCE_NOT_FOUND = unchecked((int)0x80071069);
    }
}
