/*
 * Reports whether an exception is a COMException whose ErrorCode equals one specific HRESULT; any
 * other exception, or null, gives false.
 */
using System;
using System.Runtime.InteropServices;

namespace UAVR.Common.Helpers
{
    public static class ExceptionHelper
    {
        public static bool IsWMIException(Exception e)
        {
            var comE = e as COMException;
            if (comE != null)
            {
                return comE.ErrorCode == unchecked((int)0x800706BA);
            }
            return false;
        }
    }
}
