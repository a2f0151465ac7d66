/*
 * Resolves the MAC address for an IP address given as text through a native call. It returns null
 * when the call reports a nonzero result, and logs at debug level whenever no usable address comes
 * back. Any text from '%' onward is removed before the lookup.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Common.Logging;
using Ellavan.Spa.Core.Properties;
using System.Linq;
using System.Security.Permissions;

namespace Ellavan.Spa.Core
{
    internal class MacAddressProvider : IMacAddressProvider
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Under code access security, callers must hold permission to call unmanaged code, since
        /// the lookup goes through NativeMethods.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public string Get(string destIpAsString)
        {
            // An address with a '%' suffix is cut at the '%', so fe80::1%12 becomes fe80::1. A
            // null input skips this and reaches the native call unchanged.
            if (destIpAsString != null && destIpAsString.Contains('%'))
            {
                destIpAsString = destIpAsString.Substring(0, destIpAsString.IndexOf('%'));
            }
            var pmac = String.Empty;
            var res = NativeMethods.ResolveMAC(destIpAsString, out pmac);

            // Any nonzero result is logged as its HRESULT exception, and whatever the call wrote
            // to pmac is discarded.
            if (res != 0)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, Resources.Messages.GetMacFrom, Marshal.GetExceptionForHR(res));
                pmac = null;
            }
            // This is reached both after a failure and when the call succeeded with an empty
            // string.
            if (String.IsNullOrEmpty(pmac))
            {
                Log.Debug("Send ARP. GetMAC returns empty string. IP: " + destIpAsString);
            }

            return pmac;
            
        }
    }
}
