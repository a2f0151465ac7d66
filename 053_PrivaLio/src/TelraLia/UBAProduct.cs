/*
 * Describes one agent product whose installation is detected either by a registry key under the
 * suite root or by a configuration file beside the system directory. The constructor fills the
 * identity and path fields, then calls Update to set isInstalled and configSource. The static
 * pathConfig and smConfig are shared by every instance.
 */
using Microsoft.Win32;
using System;
using System.IO;
using PrivaLio;
using PrivaLio.AgentState;

namespace TelraLia
{
    public class UBAProduct : AgentProduct
    {
        /// <summary>
        /// GetDirectoryName takes the parent of the system directory, so C:\Windows\System32 fills
        /// the template with C:\Windows.
        /// </summary>
        public static string pathConfig = String.Format(USBBlockerConfig.pathTemplate, System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory));
        public static StateManager<USBBlockerConfig> smConfig = new StateManager<USBBlockerConfig>(new USBBlockerConfig());

        public UBAProduct()
        {
            productEventSource = StringLookup.hg(284459686);
            m_bFullVersion = false;
            productcode = StringLookup.hg(284459644);
            productname = StringLookup.hg(284459630);
            productshortcode = new string[] { StringLookup.hg(284459600) };
            enableBrowseGroupName = StringLookup.hg(284459595) + productshortcode[0];
            sRootRegKey = AgentProduct.sRootEllaVanKey + StringLookup.hg(284459565);
            pathLicenseHKLM = StringLookup.hg(284459539);
            pathLicenseTargetHKLM = StringLookup.hg(284459979);
            Update();
        }

        public override void Update()
        {
            configSource = ConfigSource.None;

            isInstalled = false;
            RegistryKey lk = Registry.LocalMachine.OpenSubKey(sRootRegKey);
            string testConfigPath = String.Format(USBBlockerConfig.pathTemplate, System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory));

            isInstalled = (lk != null);
            // Either the key or the file alone is enough to count as installed.
            isInstalled |= File.Exists(testConfigPath);

            // When both exist, the registry key wins over the file.
            if (lk != null)
            {
               configSource = ConfigSource.RegistryPolicy;
            }
            else if (File.Exists(testConfigPath))
            {
               configSource = ConfigSource.LocalFile;
            }

            // Checked last, so a policy key marks the product installed with a registry source
            // even if neither earlier check succeeded.
            using (RegistryKey lkPolicy = Registry.LocalMachine.OpenSubKey(StringLookup.hg(284459932)))
            {
                if (lkPolicy != null)
                {
                    isInstalled = true;
                    configSource = ConfigSource.RegistryPolicy;
                }
            }
        }
    }
}
