/*
 * Visitor that moves either kind of report data holder under the destination parent folder given
 * at construction, by calling the holder's ChangeParentFolder. A null holder throws
 * ArgumentNullException.
 */
using System;

namespace Ellavan.Spa.Core.Reports
{
    public class ReportHolderMoveHelper : IReportDataHolderVisitor
    {
        /// <summary>
        /// Applied unchanged to every holder this visitor visits.
        /// </summary>
        private readonly string destParentFolder;
        public ReportHolderMoveHelper(string destParentFolder)
        {
            this.destParentFolder = destParentFolder;
        }

        public void Visit(DirectoryReportDataHolder report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));

            report.ChangeParentFolder(destParentFolder);
        }

        public void Visit(CompressedReportDataHolder report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));
            report.ChangeParentFolder(destParentFolder);
        }
    }
}
