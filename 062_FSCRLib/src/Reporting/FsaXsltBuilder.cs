/*
 * Supplies the XSLT template pieces for the change report by overriding the base builder's
 * template hooks, each of which returns a string from the ChangeTypes resources. The body template
 * keeps the base body and appends the audit auto-config state section, while the other hooks
 * replace the base pieces outright.
 */
using FSCRLib.Properties;
using Ellavan.Common.Reports.Email;

namespace FSCRLib.Reporting
{
    public class FsaXsltBuilder : ReportXsltBuilder
    {
        protected override string GetBodyTemplate()
        {
            return base.GetBodyTemplate() +
                   ReportTemplates.ChangeTypes.AuditAutoConfigState;
        }

        protected override string GetSummaryItemsTemplate()
        {
            return ReportTemplates.ChangeTypes.SummaryItems;
        }

        protected override string GetChangeTypeTemplate()
        {
            return ReportTemplates.ChangeTypes.ChangeType;
        }

        protected override string GetStylesTemplate()
        {
            return ReportTemplates.ChangeTypes.Styles;
        }

        protected override string GetReportModelTemplate()
        {
            return ReportTemplates.ChangeTypes.ReportModel;
        }
    }
}
