using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Ellavan.Common.Reports.Email
{
    /// <summary>
    /// XSLT fragments of the e-mail reports (ReportXsltBuilderResources.resx): the source stylesheet with its
    /// {{{Styles}}} and {{{Body}}} placeholders, the report styles and the body's templates.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ReportXsltBuilderResources
    {
        internal static string SourceTemplate { get { return ResourceManager.GetString("SourceTemplate", Culture); } }

        internal static string TitleTemplate { get { return ResourceManager.GetString("TitleTemplate", Culture); } }

        internal static string ReportStylesTemplate { get { return ResourceManager.GetString("ReportStylesTemplate", Culture); } }

        internal static string ReportModelTemplate { get { return ResourceManager.GetString("ReportModelTemplate", Culture); } }

        internal static string HeaderTemplate { get { return ResourceManager.GetString("HeaderTemplate", Culture); } }

        internal static string SummarySectionTemplate { get { return ResourceManager.GetString("SummarySectionTemplate", Culture); } }

        internal static string SummaryItemsTemplate { get { return ResourceManager.GetString("SummaryItemsTemplate", Culture); } }

        internal static string MachineItemTemplate { get { return ResourceManager.GetString("MachineItemTemplate", Culture); } }

        internal static string MachinesSectionTemplate { get { return ResourceManager.GetString("MachinesSectionTemplate", Culture); } }

        internal static string ChangesTemplate { get { return ResourceManager.GetString("ChangesTemplate", Culture); } }

        internal static string ChangeItemTemplate { get { return ResourceManager.GetString("ChangeItemTemplate", Culture); } }

        internal static string DetailItemTemplate { get { return ResourceManager.GetString("DetailItemTemplate", Culture); } }

        internal static string ChangeTypeTemplate { get { return ResourceManager.GetString("ChangeTypeTemplate", Culture); } }

        internal static string EmptyTableTemplate { get { return ResourceManager.GetString("EmptyTableTemplate", Culture); } }

        internal static string NoChangesTemplate { get { return ResourceManager.GetString("NoChangesTemplate", Culture); } }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new ResourceManager("Ellavan.Common.Reports.Email.ReportXsltBuilderResources", typeof(ReportXsltBuilderResources).Assembly);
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
