using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Ellavan.Common.Reports.Email
{
    /// <summary>
    /// XSLT fragments of the licence-expired e-mail (EmailString.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class EmailString
    {
        internal static string StylesTemplateLicenseExpired { get { return ResourceManager.GetString("StylesTemplateLicenseExpired", Culture); } }

        internal static string HeadTemplateLicenseExpired { get { return ResourceManager.GetString("HeadTemplateLicenseExpired", Culture); } }

        internal static string HeadColoringTemplate { get { return ResourceManager.GetString("HeadColoringTemplate", Culture); } }

        internal static string BodyTemplateLicenseExpired { get { return ResourceManager.GetString("BodyTemplateLicenseExpired", Culture); } }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new ResourceManager("Ellavan.Common.Reports.Email.EmailString", typeof(EmailString).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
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
