namespace EllaVan.SQLReportViewer.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode, CompilerGenerated]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager("EllaVan.SQLReportViewer.Properties.Resources", typeof(EllaVan.SQLReportViewer.Properties.Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string STR_CONFIRM_DELETE_USER
        {
            get
            {
                return ResourceManager.GetString("STR_CONFIRM_DELETE_USER", resourceCulture);
            }
        }

        internal static string STR_SQL_ROLES_ALREADY_EXISTS
        {
            get
            {
                return ResourceManager.GetString("STR_SQL_ROLES_ALREADY_EXISTS", resourceCulture);
            }
        }

        internal static string STR_SQL_ROLES_WRONG_USERNAME
        {
            get
            {
                return ResourceManager.GetString("STR_SQL_ROLES_WRONG_USERNAME", resourceCulture);
            }
        }
    }
}
