using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using PrivaLio.IISHelper.IPHelper;

namespace PrivaLio.IISHelper
{
    public partial class IISHelper
    {

        public const int DEFAULT_SSL_PORT = 443;
        public const int DEFAULT_HTTP_PORT = 80;

        /// <summary>
        /// Site-state codes compared with the value that State and StartSite read. Only STARTED and
        /// PAUSED are compared directly, so StartSite treats every other value, STOPPED included,
        /// as a reason to call Start.
        /// </summary>
        public const int MD_SERVER_STATE_STARTED = 2;
        public const int MD_SERVER_STATE_STOPPED = 4;
        public const int MD_SERVER_STATE_PAUSED = 6;

        private string m_machineName;
        private int m_SiteID;
        private string m_siteDescription;
        private List<SiteBindings> m_sitesslbindings;
        private List<SiteBindings> m_sitebindings;

        /// <summary>
        /// Process-name suffixes that CheckSiteConflicts accepts as known owners of a port. A port
        /// held by a process whose name ends in one of these is not reported as a conflict.
        /// </summary>
        private static readonly string[] oddProcesses;

        /// <summary>
        /// Assigned only in the static constructor. It gates every Trace.WriteLineIf call in this
        /// class, so no detailed trace output is written when it is false.
        /// </summary>
        public static readonly bool s_detailedLog;

        static IISHelper()
        {
            // detailedLog becomes true only when the registry setting exists. The finally block
            // copies it into s_detailedLog even if setting up the listener throws.
            string logfolder = null;
            var detailedLog = false;
            oddProcesses = new string[] { StringLookup.hg(284435184), StringLookup.hg(284435165) };
            try
            {
                var logfolderAsObject = DB_Utils.GetRegistryDBSetting(string.Empty, StringLookup.hg(284435152), StringLookup.hg(284435142));
                if (logfolderAsObject != null)
                {
                    logfolder = logfolderAsObject.ToString();
                    detailedLog = logfolder != null;
                }

                // When no setting was found, logfolder is null and Path.Combine throws. The catch
                // below then writes the message to Trace instead of adding a listener, so the
                // type's initialization still completes. Append mode keeps earlier log lines, and
                // AutoFlush pushes each trace line to the file as it is written.
                var listener = new TextWriterTraceListener(new FileStream(Path.Combine(logfolder, "request/diagram.log"), FileMode.Append));
                Trace.Listeners.Add(listener);
                Trace.AutoFlush = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to initialize logger:" + Environment.NewLine + ex.Message);
            }
            finally
            {
                s_detailedLog = detailedLog;
                Trace.WriteLineIf(s_detailedLog, "Started");
            }
        }
        /// <summary>
        /// Resolves the site ID immediately. The constructor therefore throws when no site matches
        /// the description. The description is stored up front, so SiteDescription never needs to
        /// read it from IIS.
        /// </summary>
        public IISHelper(string siteDescription, string machineName)
        {
            m_machineName = machineName;
            m_siteDescription = siteDescription;
            LoadSiteFromSiteDescription(siteDescription);
        }
        /// <summary>
        /// Performs no lookup at all. The ID is first checked against IIS only when a property
        /// reads the directory.
        /// </summary>
        public IISHelper(int siteID, string machineName)
        {
            m_machineName = machineName;
            m_SiteID = siteID;
        }

        /// <summary>
        /// Loaded on first access and then cached for the life of the instance, so binding changes
        /// made in IIS afterwards are not seen.
        /// </summary>
        public List<SiteBindings> TCPBindings
        {
            get
            {
                if (m_sitebindings == null)
                {
                    LoadTCPBindings();
                }
                return m_sitebindings;
            }
        }

        public List<SiteBindings> SSLBindings
        {
            get
            {
                if (m_sitesslbindings == null)
                {
                    LoadSSLBindings();
                }

                return m_sitesslbindings;
            }
        }

        /// <summary>
        /// Scans the W3SVC children and matches both the schema class and the description
        /// case-insensitively; the first match wins. The entry's Name is taken as the numeric site
        /// ID, so int.Parse throws if that name is not a number.
        /// </summary>
        private void LoadSiteFromSiteDescription(string siteDescription)
        {
            var computer = new DirectoryEntry("IIS://" + m_machineName + "/W3SVC");

            foreach (DirectoryEntry website in computer.Children)
            {
                if (string.Compare(website.SchemaClassName, StringLookup.hg(284434992), true) == 0)
                {
                    if (string.Compare((string)website.Properties[StringLookup.hg(284434973)].Value, siteDescription, true) == 0)
                    {
                        m_SiteID = int.Parse(website.Name);
                        return;
                    }
                }
            }

            throw new Exception("Could not find item.");
        }

        public int SiteID
        {
            get
            {
                return m_SiteID;
            }
        }

        private bool? m_isSiteSSL;

        /// <summary>
        /// Tests the bit with value 8 in a flags property. The result is cached in m_isSiteSSL, so
        /// the directory is read at most once per instance.
        /// </summary>
        public bool IsSiteSSL
        {
            get
            {
                if (!m_isSiteSSL.HasValue)
                {
                    var parent = new DirectoryEntry(string.Format(StringLookup.hg(284435447), m_machineName, m_SiteID));
                    m_isSiteSSL = (((int)parent.Properties[StringLookup.hg(284435412)][0] & 8) != 0);
                }

                return m_isSiteSSL.Value;
            }
        }

        /// <summary>
        /// Not cached. Every read opens a new DirectoryEntry, so callers always see the site's
        /// current state.
        /// </summary>
        public int State
        {
            get
            {
                var query = string.Format(StringLookup.hg(284435395), m_machineName, m_SiteID);

                var parent = new DirectoryEntry(query);

                var SiteState = (int)parent.Properties[StringLookup.hg(284435365)].Value;

                return SiteState;
            }
        }
        /// <summary>
        /// Reads the binding property from the parent of the entry at the site path, and disposes
        /// the entry even if the read throws. m_sitebindings is assigned before the read, so a
        /// failed read leaves a non-null empty list, and TCPBindings will not retry. The property
        /// value is either an object[] holding several bindings or one plain string; each binding
        /// is parsed with isSSL set to false.
        /// </summary>
        private void LoadTCPBindings()
        {
            object bindingProperty = null;
            m_sitebindings = new List<SiteBindings>();

            var parent = new DirectoryEntry(string.Format(StringLookup.hg(284435447), m_machineName, m_SiteID));
            try
            {
                bindingProperty = parent.Parent.Properties[StringLookup.hg(284435351)].Value;
            }
            finally
            {
                parent.Dispose();
            }

            if (bindingProperty != null)
            {
                if (bindingProperty is object[] bindings)
                {
                    foreach (string binding in bindings)
                    {
                        m_sitebindings.Add(ParseBinding(binding, false));
                    }
                }
                else
                {
                    m_sitebindings.Add(ParseBinding((string)bindingProperty, false));
                }
            }
        }
        /// <summary>
        /// Mirrors LoadTCPBindings but reads the SSL binding property and marks each parsed binding
        /// with isSSL true. It has the same caching effect: the list exists even if the read fails.
        /// </summary>
        private void LoadSSLBindings()
        {
            object bindingProperty = null;
            m_sitesslbindings = new List<SiteBindings>();

            var parent = new DirectoryEntry(string.Format(StringLookup.hg(284435447), m_machineName, m_SiteID));
            try
            {
                bindingProperty = parent.Parent.Properties[StringLookup.hg(284435330)].Value;
            }
            finally
            {
                parent.Dispose();
            }

            if (bindingProperty != null)
            {
                if (bindingProperty is object[] bindings)
                {
                    foreach (string binding in bindings)
                    {
                        m_sitesslbindings.Add(ParseBinding(binding, true));
                    }
                }
                else
                {
                    m_sitesslbindings.Add(ParseBinding((string)bindingProperty, true));
                }
            }
        }

        private static SiteBindings ParseBinding(string format, bool isSSL)
        {
            var results = new SiteBindings();
            var ip_End = format.IndexOf(':');
            if (ip_End == 0)
            {
                results.Ip = string.Empty;
            }
            else
            {
                results.Ip = format.Substring(0, ip_End);
            }

            var header_Start = format.IndexOf(':', ip_End + 1);
            // A trailing colon means the binding has no host header.
            if (header_Start == format.Length - 1)
            {
                results.Header = string.Empty;
            }
            else
            {
                results.Header = (format.Substring(header_Start + 1));
            }

            // int.Parse throws a FormatException if the text between the two colons is not a
            // number.
            results.Port = int.Parse(format.Substring(ip_End + 1, header_Start - ip_End - 1));

            results.IsSsl = isSSL;

            return results;
        }

        /// <summary>
        /// Read lazily from the site-ID path and cached. It is already set when the instance was
        /// built from a description.
        /// </summary>
        public string SiteDescription
        {
            get
            {
                if (m_siteDescription == null)
                {
                    var parent = new DirectoryEntry(string.Format(StringLookup.hg(284435395), m_machineName, m_SiteID));

                    try
                    {
                        m_siteDescription = parent.Properties[StringLookup.hg(284434973)].Value.ToString();
                    }
                    finally
                    {
                        parent.Dispose();
                    }
                }

                return m_siteDescription;
            }
        }

        /// <summary>
        /// Hashes on the site ID alone; the machine name plays no part.
        /// </summary>
        public override int GetHashCode()
        {
            return m_SiteID.GetHashCode();
        }

        /// <summary>
        /// Builds one IISHelper for each site-class child and keeps it if any of its TCP bindings
        /// uses the given port. The break adds each site at most once, even when several of its
        /// bindings share that port. Every candidate site loads its bindings from IIS.
        /// </summary>
        public static List<IISHelper> SitesOnTCPPort(int port, string machine)
        {
            var sites = new List<IISHelper>();

            var IISConnectionString = "IIS://" + machine + "/W3SVC";

            using (var root = new DirectoryEntry(IISConnectionString))
            {
                foreach (DirectoryEntry website in root.Children)
                {
                    if (string.Compare(website.SchemaClassName, StringLookup.hg(284434992), true) == 0)
                    {
                        var x = new IISHelper(int.Parse(website.Name), machine);
                        foreach (var y in x.TCPBindings)
                        {
                            if (y.Port == port)
                            {
                                sites.Add(x);
                                break;
                            }
                        }
                    }
                }
            }
            return sites;
        }
        /// <summary>
        /// Lists every site-class child as a new instance. No bindings or state are read at this
        /// point.
        /// </summary>
        public static List<IISHelper> AllSites(string machine)
        {
            var sites = new List<IISHelper>();

            var IISConnectionString = "IIS://" + machine + "/W3SVC";

            using (var root = new DirectoryEntry(IISConnectionString))
            {
                foreach (DirectoryEntry website in root.Children)
                {
                    if (string.Compare(website.SchemaClassName, StringLookup.hg(284434992), true) == 0)
                    {

                        sites.Add(new IISHelper(int.Parse(website.Name), machine));
                    }
                }
            }
            return sites;
        }
        /// <summary>
        /// Both parameterless overloads pass the same fixed machine name taken from StringLookup.
        /// </summary>
        public static List<IISHelper> AllSites()
        {
            return AllSites(StringLookup.hg(284490709));
        }
        public static List<IISHelper> SitesOnTCPPort(int port)
        {
            return SitesOnTCPPort(port, StringLookup.hg(284490709));
        }

        /// <summary>
        /// Returns an empty string when no conflict is found. Otherwise it returns a localized
        /// message describing the first conflict hit, in this order: TCP bindings against other
        /// sites, SSL bindings against other sites, then TCP ports and SSL ports against running
        /// processes.
        /// </summary>
        public static string CheckSiteConflicts(int siteID)
        {
            IISHelper w3SvcExistingSite;

            var oldSiteActive = new IISHelper(siteID);

            // These sets hold the bindings of the site being checked. Matching them against other
            // sites relies on how SiteBindings defines equality and hashing.
            var nonAssignerTCPPorts = new HashSet<SiteBindings>();
            var nonAssignerSSLPorts = new HashSet<SiteBindings>();

            var allW3SvcSites = IISHelper.AllSites();

            var tcpPorts = new Dictionary<int, HashSet<SiteBindings>>();
            var sslPorts = new Dictionary<int, HashSet<SiteBindings>>();

            // Collect the bindings of this site and of all the other running sites
            foreach (var site in allW3SvcSites)
            {
                // The target site's bindings are collected whatever its state. The site is then
                // skipped, so it is never compared with itself.
                if (site.SiteID == siteID)
                {
                    foreach (var newSiteTCPBinding in site.TCPBindings)
                    {
                        nonAssignerTCPPorts.Add(newSiteTCPBinding);
                    }

                    foreach (var newSiteSSLBinding in site.SSLBindings)
                    {
                        nonAssignerSSLPorts.Add(newSiteSSLBinding);
                    }
                    continue;
                }
                // Stopped or paused sites are left out of the comparison.
                if (site.State != MD_SERVER_STATE_STARTED)
                {
                    continue;
                }

                var tcpBindings = new HashSet<SiteBindings>();
                foreach (var binding in site.TCPBindings)
                {
                    tcpBindings.Add(binding);
                }
                tcpPorts.Add(site.SiteID, tcpBindings);

                var sslBindings = new HashSet<SiteBindings>();
                foreach (var binding in site.SSLBindings)
                {
                    sslBindings.Add(binding);
                }
                sslPorts.Add(site.SiteID, sslBindings);
            }

            // Start a search involving the incoming HTTP ports against existing websites...
            foreach (var port in nonAssignerTCPPorts)
            {
                // Returns on the first match. The message arguments are the target site's
                // description, the other site's description and the port.
                foreach (var endpiont in tcpPorts)
                {
                    if (endpiont.Value.Contains(port))
                    {
                        // Built only so the conflicting site's description can go into the
                        // message.
                        w3SvcExistingSite = new IISHelper(endpiont.Key);
                        return string.Format(LocalizedResources.ResourceText190(), oldSiteActive.SiteDescription, w3SvcExistingSite.SiteDescription, port.Port);
                    }
                }
            }

            // Start a search involving the incoming SSL ports against existing websites...
            foreach (var port in nonAssignerSSLPorts)
            {
                foreach (var endpiont in sslPorts)
                {
                    if (endpiont.Value.Contains(port))
                    {
                        w3SvcExistingSite = new IISHelper(endpiont.Key);
                        return string.Format(LocalizedResources.ResourceText190(), oldSiteActive.SiteDescription, w3SvcExistingSite.SiteDescription, port.Port);
                    }
                }
            }

            //Next two checks attempt to identify any other processes that are unknown to this program.
            //These tasks can not "fix" the service with this program in ANY matter. Only do so by informing the user.

            // Step through each http port to check if any 3rd party program(s) are using the incoming site ports...
            var knownConflict = false;
            // WhatProcessIsUsingThisPort returns an empty string when no connection uses the port.
            // Otherwise it returns a process name or path. A port held by a process whose name
            // ends with one of the oddProcesses entries is accepted. Any other owner produces a
            // message naming that process and the port.
            foreach (var newPort in nonAssignerTCPPorts)
            {
                var runningService = IPHelper.IPHelper.WhatProcessIsUsingThisPort(newPort.Port);
                if (!runningService.Equals(string.Empty))
                {
                    foreach (var oddService in oddProcesses)
                    {
                        if (runningService.EndsWith(oddService, StringComparison.OrdinalIgnoreCase))
                        {
                            knownConflict = true;
                        }
                    }

                    if (!knownConflict)
                    {
                        return string.Format(LocalizedResources.ResourceText189(), oldSiteActive.SiteDescription, runningService, newPort.Port);
                    }
                }
            }

            // Step through each https port to check if any 3rd party program(s) are using the incoming site ports...
            knownConflict = false;
            // Repeats the process check for the SSL ports, after resetting knownConflict.
            foreach (var newPort in nonAssignerSSLPorts)
            {
                var runningService = IPHelper.IPHelper.WhatProcessIsUsingThisPort(newPort.Port);
                if (!runningService.Equals(string.Empty))
                {
                    foreach (var oddService in oddProcesses)
                    {
                        if (runningService.EndsWith(oddService, StringComparison.OrdinalIgnoreCase))
                        {
                            knownConflict = true;
                        }
                    }

                    if (!knownConflict)
                    {
                        return string.Format(LocalizedResources.ResourceText189(), oldSiteActive.SiteDescription, runningService, newPort.Port);
                    }
                }
            }
            // An empty result is what StartSite tests for to decide whether to start the site.
            return string.Empty;
        }
        /// <summary>
        /// Returns the conflict message if CheckSiteConflicts found one; otherwise returns an empty
        /// string. The site is addressed on "localhost" whatever machine the checks used.
        /// Exceptions from Start are only traced, so an empty result does not prove the site
        /// actually started.
        /// </summary>
        public static string StartSite(int siteID)
        {
            Trace.WriteLineIf(s_detailedLog, string.Format("Starting website by ID {0} - {1}", siteID, new IISHelper(siteID).SiteDescription));
            Trace.WriteLineIf(s_detailedLog, string.Format("  Checking for website conflicts..."));
            var conflict = CheckSiteConflicts(siteID);

            if (conflict.Equals(string.Empty))
            {
                Trace.WriteLineIf(s_detailedLog, string.Format("  No runtime conflicts with the website. Starting the website..."));

                Trace.WriteLineIf(s_detailedLog, string.Format("  Connecting to the URL to start it....."));
                var startServerUrl = string.Format("IIS://{0}/W3SVC/{1}", "localhost", siteID);
                var site = new DirectoryEntry(startServerUrl);
                Trace.WriteLineIf(s_detailedLog, string.Format("  Path is {0}", site.Path));
                Trace.WriteLineIf(s_detailedLog, string.Format("  Guid is {0}", site.Guid));

                // Takes the first value of the state property. Only a started site skips the Start
                // call.
                var state = (int)site.Properties[StringLookup.hg(284435365)][0];
                Trace.WriteLineIf(s_detailedLog, string.Format("  Current state is {0}", state));

                // The paused branch and the not-started branch both invoke Start through ADSI;
                // they differ only in their trace text.
                if (state == MD_SERVER_STATE_PAUSED)
                {
                    Trace.WriteLineIf(s_detailedLog, string.Format("  Site {0} is paused. Attempting to start", siteID));
                    Trace.WriteLineIf(s_detailedLog, string.Format("  Executing the Start() method...."));

                    try
                    {
                        site.Invoke("Start", new object[] { });
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(s_detailedLog, ex.Message + ex.StackTrace);
                    }
                }
                else if (state != MD_SERVER_STATE_STARTED)
                {
                    Trace.WriteLineIf(s_detailedLog, string.Format("  Site {0} is  stopped.", siteID));

                    Trace.WriteLineIf(s_detailedLog, string.Format("  Executing the Start() method...."));

                    try
                    {
                        site.Invoke("Start", new object[] { });
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(s_detailedLog, ex.Message + ex.StackTrace);
                    }
                }
                else
                {
                    Trace.WriteLineIf(s_detailedLog, string.Format(
                            "  Site {0} seems to already be up and running - Not trying to start it",
                            siteID));
                }

                return string.Empty;
            }

            Trace.WriteLineIf(s_detailedLog, string.Format("  Unable to start the webserver - Reason: {0}", conflict));
            return conflict;
        }
        /// <summary>
        /// Compares each site entry's Name with the decimal form of siteId using exact string
        /// equality. Any exception, such as an unreachable machine, is logged as a warning and
        /// reported as false, so false does not tell "no such site" apart from "lookup failed".
        /// </summary>
        public static bool IsSiteExists(int siteId, string machineName)
        {
            string id;

            try
            {
                id = siteId.ToString();
                var computer = new DirectoryEntry("IIS://" + machineName + "/W3SVC");

                foreach (DirectoryEntry website in computer.Children)
                {
                    if (string.Compare(website.SchemaClassName, StringLookup.hg(284434992), true) == 0)
                    {
                        if (website.Name == id)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to find site." + ex);
                return false;
            }
        }
    }
}
