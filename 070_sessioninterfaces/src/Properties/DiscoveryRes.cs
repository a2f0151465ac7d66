using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace sessioninterfaces.Properties
{
    /// <summary>
    /// The texts of the discovery controls, from DiscoveryRes.resx.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class DiscoveryRes
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("sessioninterfaces.Properties.DiscoveryRes", typeof(DiscoveryRes).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string DefaultAccount { get { return ResourceManager.GetString("DefaultAccount", resourceCulture); } }
        internal static string DefaultSharedAuditPath { get { return ResourceManager.GetString("DefaultSharedAuditPath", resourceCulture); } }
        internal static string ErrorNAF { get { return ResourceManager.GetString("ErrorNAF", resourceCulture); } }
        internal static string FileShareDuplicateError { get { return ResourceManager.GetString("FileShareDuplicateError", resourceCulture); } }
        internal static string InvalidServerName { get { return ResourceManager.GetString("InvalidServerName", resourceCulture); } }
        internal static string InvalidUncPath { get { return ResourceManager.GetString("InvalidUncPath", resourceCulture); } }
        internal static string NetAppAutoMode { get { return ResourceManager.GetString("NetAppAutoMode", resourceCulture); } }
        internal static string NetAppHttpMode { get { return ResourceManager.GetString("NetAppHttpMode", resourceCulture); } }
        internal static string NetAppHttpsMode { get { return ResourceManager.GetString("NetAppHttpsMode", resourceCulture); } }
    }
}
