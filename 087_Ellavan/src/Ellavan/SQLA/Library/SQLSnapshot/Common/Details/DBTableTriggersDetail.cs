using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Table Tregger
    /// </summary>
    public class DBTableTriggersDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_TableTriggers; the owning table is named by table_object_id and
            // table_name.
            get
            {
                return DetailsType.DB_TableTriggers;
            }
        }

        /// <summary>
        /// All flags, including is_instead_of_trigger, are strings that start empty.
        /// </summary>
        public DBTableTriggersDetail()
        {

        }

        /// <summary>
        /// Object ID
        /// </summary>
        public string object_id = string.Empty;

        /// <summary>
        /// Table object ID;
        /// </summary>
        public string table_object_id = string.Empty;

        /// <summary>
        /// Table name;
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
        /// is shipped
        /// </summary>
        public string is_ms_shipped = String.Empty;

        /// <summary>
        ///  is dabled
        /// </summary>
        public string is_disabled = String.Empty;

        /// <summary>
        /// not for replication
        /// </summary>
        public string is_not_for_replication = String.Empty;

        /// <summary>
        /// Is instead of trigger
        /// </summary>
        public string is_instead_of_trigger = String.Empty;
    }
}
