using System;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Helpers;

namespace Ellavan.ALE.Services.TerminalServicing
{
    internal sealed partial class TerminalSessionReader
    {
        /// <summary>
        /// Hands the native buffer and its size to the converter, then frees the buffer.
        /// </summary>
        private T QuerySessionInformation<T>(uint sessionId, SessionInfoClass infoClass, Func<IntPtr, int, T> convert)
        {
            IntPtr buffer;
            int bytesReturned;
            Utils.ThrowForHR(WtsNative.WTSQuerySessionInformation(_terminalServer, sessionId, infoClass, out buffer, out bytesReturned),
                ErrorMessages.GetResourceString31().AsFormat(_computer.GetLogName()));
            try
            {
                return convert(buffer, bytesReturned);
            }
            finally
            {
                WtsNative.WTSFreeMemory(buffer);
            }
        }
    }
}
