/*
 * Describes a second agent product whose registry root and license paths are built by appending
 * its product code to the suite root. The constructor fills the identity fields, then calls
 * Update, which checks only that HKLM key and never a file.
 */
using Microsoft.Win32;

namespace TelraLia
{
    public class WPMAProduct : AgentProduct
    {
        public WPMAProduct()
        {
            productEventSource = StringLookup.hg(284459886);
            m_bFullVersion = false;
            productcode = StringLookup.hg(284459836);
            productname = StringLookup.hg(284459886);
            productshortcode = new string[] { StringLookup.hg(284459802) };
            enableBrowseGroupName = StringLookup.hg(284459595) + productshortcode[0];
            sRootRegKey = AgentProduct.sRootEllaVanKey + productcode;
            pathLicenseHKLM = sRootRegKey + StringLookup.hg(284459788);
            pathLicenseTargetHKLM = StringLookup.hg(284460285) + productcode;

            Update();
        }

        public override void Update()
        {
            // Both fields are reset first, so a key that has been removed since an earlier call
            // leaves the product marked as not installed.
            isInstalled = false;
            configSource = ConfigSource.None;

            RegistryKey lk = Registry.LocalMachine.OpenSubKey(sRootRegKey);
            isInstalled = (lk != null);

            if (lk != null)
            {
                configSource = ConfigSource.RegistryPolicy;
            }
        }
    }
}
