/*
 * Adds protocol bits to the process-wide allowed security protocols, keeping those already
 * enabled.
 */
using System.Net;

namespace EllaVan.CommonHelper.ServicePointManager {
    public static class ServicePointManagerHelper {
        public static void SetSecurityProtocol(int mask) {
            System.Net.ServicePointManager.SecurityProtocol = (SecurityProtocolType)((int)System.Net.ServicePointManager.SecurityProtocol | mask);
        }

        // Sometimes SecurityProtocolTypes is not supported (.Net 4.0 < 4.0.3)
        public static bool TrySetSecurityProtocol(int mask) {
            try {
                SetSecurityProtocol(mask);
                return true;
            } catch {
                return false;
            }
        }

        public static void SetSecurityProtocolTls12() {
            // Any failure is swallowed and the returned flag is dropped, so callers cannot tell
            // whether the bits were applied.
            TrySetSecurityProtocol(0xf00);
        }
    }
}
