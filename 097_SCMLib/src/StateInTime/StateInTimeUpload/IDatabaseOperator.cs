using SCMLib.StateInTime.Library;
using SCMLib.StateInTime.Library.EllavanLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Principal;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IDatabaseOperator
    {
        void DeleteHiddenConfObjects(int sessionId);
        void BulkSave(DataTable[] tables, string[] destinations, int operationTimeoutInSeconds);
        void DeleteItemName(int itemNameId);
        Dictionary<int, string> GetSessionItems(int sessionId);
        void CreateTableBaseACL(string tableName);
        void DropTempTable(string tableName);
        void SwitchConfObjects(int sessionId, int itemId, string computerName);
        int AddObjectTypeReturnId(string type);
        int AddItem(string name, int session);
        int AddSessionReturnId( IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId);
        DataTable ReadConfSecurityTempBaseACL(string tableName, string sessionID);
        void UpdateSessionsNames(string sManagedObject, Guid containerId);
        void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime);
        void DeleteZeroSession( string sManagedObject, int productCode, Guid containerId);
        void OptimizeDatabase();
        DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, Guid containerId);
        int GetDbVersion();
        int GetObjectsMaxIds(int sessionId);
        int AddSecurityNameReturnId(SecurityIdentifier sid, string name, int type);
        void DeleteSession( IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId);
        int GetPropertyValuesMaxIds(int sessionId);
        void CloseConnection();
        int AddObjectPropertyReturnId(string original, string friendly);
        void OpenConnection();
        int AddObjectComputerReturnId(string computerName, int sessionId);
        List<IConfRepSession> GetAvailableSessions( string sManagedObject, int productCode, Guid containerId);
        int GetZeroSessionId(string managedObject, int productCode, Guid containerId);
    }
}
