using System;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>
    /// One row of a SQL trace, with the columns the processors read.
    /// </summary>
    public class SqlEvent
    {
        public const int AuditLogin = 14;
        public const int AuditLoginFailed = 20;
        public const int AuditSchemaObjectAccess = 114;

        public const long PermissionSelect = 1;
        public const long PermissionUpdate = 2;
        public const long PermissionInsert = 8;
        public const long PermissionDelete = 16;
        public const long PermissionExecute = 32;

        public long RowNumber { get; set; }
        public int EventClass { get; set; }
        public DateTime StartTime { get; set; }
        public int DatabaseId { get; set; }
        public string DatabaseName { get; set; }
        public string SchemaName { get; set; }
        public string ObjectName { get; set; }
        public string LoginName { get; set; }
        public string NTUserName { get; set; }
        public string NTDomainName { get; set; }
        public string HostName { get; set; }
        public string ApplicationName { get; set; }
        public long Permissions { get; set; }
        public bool Success { get; set; } = true;

        /// <summary>How many equal events a merging buffer folded into this one.</summary>
        public int Count { get; set; } = 1;

        /// <summary>The account as DOMAIN\user for a Windows login, else the SQL login.</summary>
        public string Account => string.IsNullOrEmpty(NTUserName) ? LoginName : NTDomainName + "\\" + NTUserName;
    }
}
