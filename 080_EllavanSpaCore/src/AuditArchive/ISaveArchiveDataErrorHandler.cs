/*
 * Handles a failed archive save: it receives the named database change data sets, their position
 * log holder, the exception and the file storage, and returns a set of strings.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;

namespace Ellavan.Spa.Core.AuditArchive
{
    public interface ISaveArchiveDataErrorHandler
    {
        HashSet<string> OnSaveError(IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>> dataSets, ILogDataHolder<string, string> positionDataHolder, System.Exception ex, IFileStorage fileStorage);
    }
}
