/*
 * Builds the report's XSLT body by joining fixed template fragments, on top of the base builder
 * that inserts them into the source stylesheet. GetBodyTemplate fixes the order of the sections,
 * and virtual getters let a subclass swap single fragments. The machines section, the machine
 * item, the summary section wrapper and the empty-table and no-changes pieces cannot be
 * overridden. The base places this result after the title template, so the combined text must
 * still parse as well-formed XML when Build loads it.
 */
namespace Ellavan.Common.Reports.Email
{
    public class ReportXsltBuilder : XsltBuilder
    {
        protected override string GetBodyTemplate()
        {
            // Fragments are joined in exactly this order with no separators, so overriding one
            // virtual piece changes only that slice of the output.
            return
                GetReportModelTemplate() +
                GetHeaderTemplate() +
                GetSummarySectionTemplate() +
                GetMachineItemTemplate() +
                GetChangesTemplate() +
                GetChangeTypeTemplate() +
                GetMachinesSectionTemplate();
        }

        protected override string GetStylesTemplate()
        {
            // Replaces the base's empty styles, so the {{{Styles}}} placeholder receives the
            // report style text.
            return ReportXsltBuilderResources.ReportStylesTemplate;
        }

        protected virtual string GetReportModelTemplate()
        {
            return ReportXsltBuilderResources.ReportModelTemplate;
        }

        protected virtual string GetHeaderTemplate()
        {
            return ReportXsltBuilderResources.HeaderTemplate;
        }

        private static string GetMachinesSectionTemplate()
        {
            return
                ReportXsltBuilderResources.MachinesSectionTemplate;
        }

        /// <summary>
        /// The changes section carries its own item, no-changes and empty-table fragments, so an
        /// override of this method drops all three unless it calls them.
        /// </summary>
        protected virtual string GetChangesTemplate()
        {
            return
                ReportXsltBuilderResources.ChangesTemplate +
                GetChangeItemTemplate() +
                GetNoChangesTemplate() +
                GetEmtyTableTemplate();
        }

        /// <summary>
        /// Detail text follows the change item text, so overriding GetDetailItemTemplate alone
        /// keeps the item fragment.
        /// </summary>
        protected virtual string GetChangeItemTemplate()
        {
            return
                ReportXsltBuilderResources.ChangeItemTemplate +
                GetDetailItemTemplate();
        }

        protected virtual string GetDetailItemTemplate()
        {
            return ReportXsltBuilderResources.DetailItemTemplate;
        }

        /// <summary>
        /// This method is private but calls the virtual GetSummaryItemsTemplate, so only the items
        /// part of the summary can be replaced.
        /// </summary>
        private string GetSummarySectionTemplate()
        {
            return
                ReportXsltBuilderResources.SummarySectionTemplate +
                GetSummaryItemsTemplate();
        }

        protected virtual string GetSummaryItemsTemplate()
        {
            return ReportXsltBuilderResources.SummaryItemsTemplate;
        }

        private static string GetMachineItemTemplate()
        {
            return ReportXsltBuilderResources.MachineItemTemplate;
        }

        protected virtual string GetChangeTypeTemplate()
        {
            return ReportXsltBuilderResources.ChangeTypeTemplate;
        }

        protected string GetEmtyTableTemplate()
        {
            return ReportXsltBuilderResources.EmptyTableTemplate;
        }

        protected string GetNoChangesTemplate()
        {
            return ReportXsltBuilderResources.NoChangesTemplate;
        }
    }
}
