using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Table Constraints
    /// </summary>
    public class DBTableConstraintsDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_TableConstraints; the table it belongs to is named by table_object_id and
            // table_name.
            get
            {
                return DetailsType.DB_TableConstraints;
            }
        }

        /// <summary>
        /// Every field is a string that starts empty; no flag here is typed as a bool.
        /// </summary>
        public DBTableConstraintsDetail()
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
        /// Definition
        /// </summary>
        public string definition = string.Empty;

        /// <summary>
        /// System name
        /// </summary>
        public string is_system_name = String.Empty;
    }
}
