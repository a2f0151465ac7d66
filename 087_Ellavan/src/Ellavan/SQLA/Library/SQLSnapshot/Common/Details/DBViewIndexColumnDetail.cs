using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели View Index Columns
    /// </summary>
    public class DBViewIndexColumnDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_ViewIndexColumn; there is one such detail for each column of a view index.
            get
            {
                return DetailsType.DB_ViewIndexColumn;
            }
        }

        /// <summary>
        /// The key ordinal and partition ordinal are kept as text, so sorting them as strings would
        /// not give number order.
        /// </summary>
        public DBViewIndexColumnDetail()
        {

        }

        /// <summary>
        /// View object ID
        /// </summary>
        public string view_object_id = string.Empty;

        /// <summary>
        /// View name
        /// </summary>
        public string view_name = string.Empty;

        /// <summary>
        ///  schema name
        /// </summary>
        public string schema_name = string.Empty;

        /// <summary>
        /// index name
        /// </summary>
        public string index_name = string.Empty;

        /// <summary>
        /// index id
        /// </summary>
        public string index_id = string.Empty;

        /// <summary>
        /// index column ID
        /// </summary>
        public string index_column_id = string.Empty;

        /// <summary>
        /// column id
        /// </summary>
        public string column_id = string.Empty;

        /// <summary>
        /// key ordinal
        /// </summary>
        public string key_ordinal = string.Empty;

        /// <summary>
        /// partition ordinal
        /// </summary>
        public string partition_ordinal = string.Empty;

        /// <summary>
        /// is descending key
        /// </summary>
        public string is_descending_key = String.Empty;

        /// <summary>
        /// included columns
        /// </summary>
        public string is_included_column = string.Empty;

    }
}
