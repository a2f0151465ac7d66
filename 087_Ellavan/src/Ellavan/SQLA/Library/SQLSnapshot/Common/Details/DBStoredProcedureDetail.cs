using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Stored Procedure
    /// </summary>
    public class DBStoredProcedureDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_StoredProcedure, whether or not the procedure is encrypted.
            get
            {
                return DetailsType.DB_StoredProcedure;
            }
        }

        /// <summary>
        /// The flag fields hold text as read rather than bools, so an unset flag stays an empty
        /// string.
        /// </summary>
        public DBStoredProcedureDetail()
        {

        }

        /// <summary>
        ///  schema name
        /// </summary>
        public string schema_name = string.Empty;

        /// <summary>
        ///  object ID
        /// </summary>
        public string object_id = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// execution replicated
        /// </summary>
        public string is_execution_replicated = string.Empty;

        /// <summary>
        /// principal name
        /// </summary>
        public string principal_name = string.Empty;

        /// <summary>
        /// use ansi nulls
        /// </summary>
        public string uses_ansi_nulls = string.Empty;

        /// <summary>
        /// used quoted indentifier
        /// </summary>
        public string uses_quoted_identifier = string.Empty;

        /// <summary>
        /// recompiled
        /// </summary>
        public string is_recompiled = string.Empty;

        /// <summary>
        /// encrypted
        /// </summary>
        public string encrypted = string.Empty;

        /// <summary>
        /// Permission
        /// </summary>
        public List<string> permissions = new List<string>();
    }
}
