/*
 * Exposes product identity, the server port setting and a filter object that decides whether a log
 * record belongs to a session query. ServerSettings reads the port from the local machine registry
 * on first use and caches it for the life of the process. SessionQuery turns wildcard text and
 * application filters into case-insensitive regular expressions when its properties are set.
 * CheckRecord then applies a time window and those expressions to each LogRecord, treating any
 * expression that was never set as match-all.
 */
namespace UAVR.ServerLib
{
    public static class ProductInfo
    {
        public static readonly int ProductId = 30;

        public static string ProductCode => Ellavan.UAVR.ServerLib.Properties.Resources.ProductCode;

        public static string ProductName => Ellavan.UAVR.ServerLib.Properties.Resources.ProductName;

        public static string[] ProductShortCode => new string[1] { "UAVR" };

        public static Ellavan.UAVR.ServerLib.Licensing.LicenseInfo GetLicenseInfo()
        {
            return new Ellavan.UAVR.ServerLib.Licensing.LicenseInfo();
        }
    }

    public static class ServerSettings
    {
        /// <summary>
        /// Null until ServerPort is first read; afterwards it holds the cached value.
        /// </summary>
        private static int? m_serverPort;

        public static int ServerPort
        {
            get
            {
                if (!ServerSettings.m_serverPort.HasValue)
                {
                    using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                          "SOFTWARE\\Ellavan\\UAVR"))
                    {
                        // Falls back to 9004 when the subkey or its Port value is absent. A stored
                        // value must box to an int, since it is cast directly. Later registry
                        // changes are not seen until the process restarts.
                        ServerSettings.m_serverPort = new int?(registryKey == null ? 9004 : (int)registryKey.GetValue(
                                                                "Port", 9004));
                    }
                }
                return ServerSettings.m_serverPort.Value;
            }
        }
    }

    public class SessionQuery
    {
        public System.Collections.Generic.List<string> servers = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> users   = new System.Collections.Generic.List<string>();
        public int                                     queryLimit;
        /// <summary>
        /// from and to each disable their bound while left at DateTime.MinValue.
        /// </summary>
        public System.DateTime                         from;
        public System.DateTime                         to;

        private System.Collections.Generic.List<string> m_applicationFilter;

        private string m_detailTextFilter;

        private System.Text.RegularExpressions.Regex matchDetailText;

        private System.Text.RegularExpressions.Regex matchApplication;

        public string Text
        {
            get
            {
                return this.m_detailTextFilter;
            }
            set
            {
                // Null or empty text installs the expression built from "*", so any detail text
                // passes. Other text is converted from wildcard form and matched without regard to
                // case.
                this.matchDetailText = !string.IsNullOrEmpty(value)
                                         ? new System.Text.RegularExpressions.Regex(
                                             UAVR.Common.FilterUtils.WildcardToRegex(value),
                                             System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                                         : new System.Text.RegularExpressions.Regex(
                                             UAVR.Common.FilterUtils.WildcardToRegex("*"),
                                             System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                this.m_detailTextFilter = value;
            }
        }

        public System.Collections.Generic.List<string> Application
        {
            get
            {
                return this.m_applicationFilter;
            }
            set
            {
                // A null or empty list installs the match-all expression built from "*".
                if (value != null && value.Count > 0)
                {
                    System.Collections.Generic.List<string> stringList = new System.Collections.Generic.List<string>();
                    string pattern = null;
                    foreach (string str in value)
                    {
                        pattern = str;
                        if (string.IsNullOrEmpty(pattern))
                        {
                            continue;
                        }
                        // Each non-empty pattern is anchored at both ends, so it must match the
                        // whole application name. For two patterns the final expression has the
                        // form (^a$)|(^b$).
                        stringList.Add(string.Format("(^{0}$)",
                                                     UAVR.Common.FilterUtils.WildcardToRegex(pattern)));
                    }
                    // If every entry was empty, the joined pattern is an empty string, and that
                    // matches any application name.
                    this.matchApplication = new System.Text.RegularExpressions.Regex(string.Join("|", stringList.ToArray()),
                                                                                     System.Text.RegularExpressions
                                                                                     .RegexOptions.IgnoreCase);
                }
                else
                {
                    this.matchApplication = new System.Text.RegularExpressions.Regex(
                        UAVR.Common.FilterUtils.WildcardToRegex("*"),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                this.m_applicationFilter = value;
            }
        }

        public bool HasDetailedFilters
        {
            get
            {
                if (this.m_detailTextFilter == null)
                {
                    // Text set to an empty string still counts as a detailed filter, because only
                    // null is checked here.
                    return this.m_applicationFilter != null && this.m_applicationFilter.Count > 0;
                }
                return true;
            }
        }

        public bool CheckRecord(UAVR.Common.LogRecord rec)
        {
            System.DateTime time = rec.time;
            // Both bounds are inclusive. A record timed exactly at from or at to passes.
            if ((this.from != System.DateTime.MinValue && time < this.from) ||
                (this.to != System.DateTime.MinValue && time > this.to))
            {
                return false;
            }
            if (this.matchApplication != null && this.matchDetailText != null)
            {
                return this.matchApplication.IsMatch(rec.app) && this.matchDetailText.IsMatch(rec.text);
            }
            if (this.matchDetailText != null)
            {
                return this.matchDetailText.IsMatch(rec.text);
            }
            // Neither property has been set by this point, or only Application was, so a missing
            // expression accepts the record.
            return this.matchApplication == null || this.matchApplication.IsMatch(rec.app);
        }
    }
}
