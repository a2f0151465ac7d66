using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели View
    /// </summary>
    public class DBViewDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_View; the schema is kept both as schema_id and as schema_name.
            get
            {
                return DetailsType.DB_View;
            }
        }

        /// <summary>
        /// The permissions list starts empty and each flag starts as an empty string.
        /// </summary>
        public DBViewDetail()
        {

        }

        /// <summary>
        /// View ID
        /// </summary>
        public string view_id = string.Empty;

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
        /// schema name
        /// </summary>
        public string schema_name = string.Empty;

        /// <summary>
        /// encrypted
        /// </summary>
        public string encrypted = string.Empty;

        /// <summary>
        /// use ansi nulls
        /// </summary>
        public string uses_ansi_nulls = string.Empty;

        /// <summary>
        /// used quoted indentifier
        /// </summary>
        public string uses_quoted_indentifier = string.Empty;

        /// <summary>
        /// schema bound
        /// </summary>
        public string is_schema_bound = string.Empty;

        /// <summary>
        /// Permission
        /// </summary>
        public List<string> permissions = new List<string>();
    }
}
