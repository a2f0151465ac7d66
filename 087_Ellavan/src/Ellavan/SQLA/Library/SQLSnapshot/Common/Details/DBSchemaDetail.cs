using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детяли панели Schema
    /// </summary>
    public class DBSchemaDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_Schema for every schema detail in any database.
            get
            {
                return DetailsType.DB_Schema;
            }
        }

        /// <summary>
        /// Lists start empty and text fields start as empty strings, so an unread value shows as
        /// blank, never null.
        /// </summary>
        public DBSchemaDetail()
        {

        }

        /// <summary>
        /// Definition
        /// </summary>
        public string def = string.Empty;

        /// <summary>
        ///  schema ID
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
        /// Owner
        /// </summary>
        public string owner = string.Empty;

        /// <summary>
        /// External properties
        /// </summary>
        public List<string> ext_properties = new List<string>();

        /// <summary>
        /// Permissions
        /// </summary>
        public List<string> permissions = new List<string>();
    }
}
