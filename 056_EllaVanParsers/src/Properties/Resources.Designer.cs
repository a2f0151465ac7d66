using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace EllaVan.Parsers.Properties
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("EllaVan.Parsers.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AllowInheritPropagate
        {
            get { return ResourceManager.GetString(nameof(AllowInheritPropagate), resourceCulture); }
        }

        internal static string Auditing
        {
            get { return ResourceManager.GetString(nameof(Auditing), resourceCulture); }
        }

        internal static string AuditTitle
        {
            get { return ResourceManager.GetString(nameof(AuditTitle), resourceCulture); }
        }

        internal static string CondACEStub
        {
            get { return ResourceManager.GetString(nameof(CondACEStub), resourceCulture); }
        }

        internal static string DenyInheritPropagate
        {
            get { return ResourceManager.GetString(nameof(DenyInheritPropagate), resourceCulture); }
        }

        internal static string DoNotPropagateFlag
        {
            get { return ResourceManager.GetString(nameof(DoNotPropagateFlag), resourceCulture); }
        }

        internal static string InheritanceFlagHeader
        {
            get { return ResourceManager.GetString(nameof(InheritanceFlagHeader), resourceCulture); }
        }

        internal static string InheritanceFlagsBoth
        {
            get { return ResourceManager.GetString(nameof(InheritanceFlagsBoth), resourceCulture); }
        }

        internal static string InheritanceFlagsKeys
        {
            get { return ResourceManager.GetString(nameof(InheritanceFlagsKeys), resourceCulture); }
        }

        internal static string InheritanceFlagsSubkeys
        {
            get { return ResourceManager.GetString(nameof(InheritanceFlagsSubkeys), resourceCulture); }
        }

        internal static string OwnerTitle
        {
            get { return ResourceManager.GetString(nameof(OwnerTitle), resourceCulture); }
        }

        internal static string Permissions
        {
            get { return ResourceManager.GetString(nameof(Permissions), resourceCulture); }
        }

        internal static string PermissionsTitle
        {
            get { return ResourceManager.GetString(nameof(PermissionsTitle), resourceCulture); }
        }
    }
}
