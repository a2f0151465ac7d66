/*
 * Holds the common description of an installed agent product: identity strings, registry and
 * license paths, install state and where its configuration comes from. Subclass constructors fill
 * the instance fields and then call Update, which they override to refresh isInstalled and
 * configSource.
 */
using Microsoft.Win32;
using PrivaLio;
using Ellavan = PrivaLio;
using System.Security.Principal;

namespace TelraLia
{
    public abstract class AgentProduct
    {
        public PrivaLio.LicenseHelper LicenseHelper = null;

        static public string suiteProductName = StringLookup.hg(284459767);
        public string productEventSource;
        static public string suiteEventSource = StringLookup.hg(284459767);
        public bool m_bFullVersion = false;
        public string productcode = null;
        public string productname = null;
        public string[] productshortcode = null;
        public string enableBrowseGroupName = null;
		static public string sRootEllaVanKey = StringLookup.hg(284459727);
        public string sRootRegKey = null;
        public string pathLicenseHKLM = null;
        public string pathLicenseTargetHKLM = null;
        public bool isInstalled = false;

        public virtual void Update(){}

        /// <summary>
        /// The base Update does nothing, so configSource stays None unless a subclass override sets
        /// it.
        /// </summary>
        public enum ConfigSource { None = 0, RegistryPolicy = 1, LocalFile = 2 }
        public ConfigSource configSource = ConfigSource.None;
    }
}
