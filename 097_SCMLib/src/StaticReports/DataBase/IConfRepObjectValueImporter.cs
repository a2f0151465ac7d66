using Ellavan.WSA.Common;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StateInTimeUpload;
using SCMLib.StaticReports.DataBase.ConfRep.Importer;
using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepObjectValueImporter : IDisposable
    {
        void Flush();
        void Import(IEnumerable<IConfRepObjectValue2> confRepObjectValueCollection);
        void InitializeImport();
        void EndImport();
    }
}
