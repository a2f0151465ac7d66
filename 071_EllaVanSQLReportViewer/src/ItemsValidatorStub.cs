/*
 * A validator that does nothing, leaving report parameters and their values exactly as passed.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.SQLReportViewer
{
    internal class ItemsValidatorStub : IManagedObjectItemsValidator
    {
        public void ValidateItems(List<ChangeReporterConfigurator.ReportParameter> reportParameters, Guid? snapshotGroupId)
        {
        }
    }
}
