using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели  Tables
    /// </summary>
    public class DBTableDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_Table; the schema is kept both as schema_id and as schema_name.
            get
            {
                return DetailsType.DB_Table;
            }
        }

        /// <summary>
        /// The permissions list starts empty; the partition flag is stored as text, not as a bool.
        /// </summary>
        public DBTableDetail()
        {

        }

        /// <summary>
        /// Table ID
        /// </summary>
        public string table_id = string.Empty;

        /// <summary>
        /// Schema ID
        /// </summary>
        public string schema_id = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// use ansi nulls flag
        /// </summary>
        public string uses_ansi_nulls = string.Empty;

        /// <summary>
        /// is replicated
        /// </summary>
        public string is_replicated = string.Empty;

        /// <summary>
        /// schema name
        /// </summary>
        public string schema_name = string.Empty;

        /// <summary>
        /// Group name
        /// </summary>
        public string group_name = string.Empty;

        /// <summary>
        /// Text filegroup
        /// </summary>
        public string text_filegroup = string.Empty;

        /// <summary>
        /// Partition scheme
        /// </summary>
        public string partition_scheme = string.Empty;

        /// <summary>
        /// Partition flag
        /// </summary>
        public string table_is_partitioned = String.Empty;

        /// <summary>
        /// Permission
        /// </summary>
        public List<string> permissions = new List<string>();
    }
}
