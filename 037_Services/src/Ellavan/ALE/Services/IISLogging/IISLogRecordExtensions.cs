using Ellavan.ALE.Services.API.IISLogging;
using UAParser;

namespace Ellavan.ALE.Services.IISLogging
{
    internal static class IISLogRecordExtensions
    {
        /// <summary>
        /// IIS writes the user agent with '+' in place of blanks; they are put back before parsing.
        /// </summary>
        public static ClientInfo ParseUserAgent(IISLogRecordData item)
        {
            return Parser.GetDefault().Parse((item.UserAgent ?? string.Empty).Replace('+', ' '));
        }
    }
}
