/*
 * Gives strongly typed access to three localized strings kept in an embedded resource set. Every
 * lookup goes through one shared ResourceManager and the optional Culture override.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Ellavan.Common.Reports.Email.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        /// <summary>
        /// Each read asks ResourceManager with the current Culture, so setting Culture changes the
        /// text of later reads.
        /// </summary>
        public static string Added { get { return ResourceManager.GetString(y.cs(1508907531), Culture); } }

        public static string Modified { get { return ResourceManager.GetString(y.cs(1508907639), Culture); } }

        public static string Removed { get { return ResourceManager.GetString(y.cs(1508907616), Culture); } }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use and reused for every later lookup.
                if ((resourceMan == null))
                {
                    resourceMan = new ResourceManager(y.cs(1508907550), typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// When left null, GetString falls back to the thread's current UI culture.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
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
    }
}
