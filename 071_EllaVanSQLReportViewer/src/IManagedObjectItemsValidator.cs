using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public interface IManagedObjectItemsValidator
    {
        void ValidateItems(List<ReportParameter> reportParameters, Guid? snapshotGroupId);
    }
}
