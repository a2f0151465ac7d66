using System;
using System.Collections.Generic;

namespace EllaVan.SQLReportViewer
{
    public interface IConfigItemsLoader
    {
        bool TryLoadItems(string managedObjectName, out List<string> values, Guid? snapshotGroupId);
    }
}
