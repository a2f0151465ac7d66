using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Table Keys
    /// </summary>
    public class DBTableKeysDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_TableKeys; the referential actions are kept as description text.
            get
            {
                return DetailsType.DB_TableKeys;
            }
        }

        /// <summary>
        /// is_disabled, is_not_trusted and the other flags stay empty strings until set, so an
        /// unset flag cannot be read as false.
        /// </summary>
        public DBTableKeysDetail()
        {

        }

        /// <summary>
        /// Object ID
        /// </summary>
        public string object_id = string.Empty;

        /// <summary>
        /// Table object ID
        /// </summary>
        public string table_object_id = string.Empty;

        /// <summary>
        /// Table name
        /// </summary>
        public string table_name = string.Empty;

        /// <summary>
        ///  schema name
        /// </summary>
        public string schema_name = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Shipped
        /// </summary>
        public string is_ms_shipped = String.Empty;

        /// <summary>
        ///  Published
        /// </summary>
        public string is_published = String.Empty;

        /// <summary>
        /// Is schema published
        /// </summary>
        public string is_schema_published = String.Empty;

        /// <summary>
        /// Disabled
        /// </summary>
        public string is_disabled = String.Empty;

        /// <summary>
        /// Not for replication
        /// </summary>
        public string is_not_for_replication = String.Empty;

        /// <summary>
        /// Trusted
        /// </summary>
        public string is_not_trusted = String.Empty;

        /// <summary>
        /// Delete
        /// </summary>
        public string delete_referential_action_desc = string.Empty;

        /// <summary>
        /// Update
        /// </summary>
        public string update_referential_action_desc = string.Empty;

        /// <summary>
        /// System name
        /// </summary>
        public string is_system_name = String.Empty;

    }
}
