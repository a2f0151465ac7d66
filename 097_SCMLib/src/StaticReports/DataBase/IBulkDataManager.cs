using SCMLib.Impersonation;
using SCMLib.Properties;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StateInTimeUpload;
using SCMLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading;

namespace SCMLib.StaticReports.DataBase
{
    public interface IBulkDataManager : IDisposable
    {
        void DeleteHiddenObjects();
        void UpdateSessionDateTime(DateTime sessionDate);
        IConfRepSession InitializeZeroSessionIncrementalUpdate(DateTime sessionDate);
        IEnumerable<IConfRepSession> GetAvailableSessionCollection();
        int Write(IConfRepObjectValue2 objectValue);
        void SwitchObjectsHiddenState(string originalSid, string sid);
        void DeleteZeroSession();
        void OptimizeDatabase();
        IEnumerable<string> DeleteOldItems(string[] itemList);
        DateTime GetZeroSessionDateTime();
        int GetDbVersion();
        void Flush();
        IConfRepSession InitializeZeroSessionIncrementalReupload();
        void EndBulk();
        void DeleteSession(IConfRepSession confRepSession);
        IConfRepSession InitializeSession(DateTime sessionDate, bool isZeroSession);
        void UpdateSessionNames();
        void Dispose();
    }
}
