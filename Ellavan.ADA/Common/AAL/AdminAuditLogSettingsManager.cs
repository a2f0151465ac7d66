using System;
using System.Diagnostics;
using System.Globalization;
using Ellavan.ADA.Common.Registry;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// The admin-audit-log collection of one Exchange scope item: the server it reads from and the
    /// time its last read reached, kept as AALLastCollected in the managed object's registry node.
    /// </summary>
    public class AdminAuditLogSettingsManager
    {
        private const string LastCollectedValue = "AALLastCollected";

        public string ServerName { get; private set; }

        public void Initialize(string serverName)
        {
            ServerName = serverName;
            Trace.TraceInformation("Admin audit log of [{0}]", serverName);
        }

        /// <summary>When the last read ended (UTC); a day back when there was none.</summary>
        public DateTime GetLastCollected()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Shared_Methods.ProductRegistryKey + @"\" + ServerName))
            {
                DateTime last;
                string text = key?.GetValue(LastCollectedValue) as string;
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out last)
                    ? last
                    : DateTime.UtcNow.AddDays(-1);
            }
        }

        public void SetLastCollected(DateTime utcTime)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Shared_Methods.ProductRegistryKey + @"\" + ServerName))
            {
                key.SetValue(LastCollectedValue, utcTime.ToString("o", CultureInfo.InvariantCulture));
            }
        }
    }
}
