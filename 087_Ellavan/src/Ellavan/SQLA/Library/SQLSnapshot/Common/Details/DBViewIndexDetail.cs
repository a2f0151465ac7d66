using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    ///  Детали панели View Index 
    /// </summary>
    public class DBViewIndexDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_ViewIndex; every flag here is a string, unlike the table index detail.
            get
            {
                return DetailsType.DB_ViewIndex;
            }
        }

        /// <summary>
        /// Every field starts as an empty string; there are no column lists here, because view
        /// index columns have their own detail type.
        /// </summary>
        public DBViewIndexDetail()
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
        ///  index ID
        /// </summary>
        public string index_id = string.Empty;

        /// <summary>
        /// type
        /// </summary>
        public string type = string.Empty;

        /// <summary>
        /// is unique
        /// </summary>
        public string is_unique = string.Empty;

        /// <summary>
        /// data space ID
        /// </summary>
        public string data_space_id = string.Empty;

        /// <summary>
        /// ignore dup key
        /// </summary>
        public string ignore_dup_key = String.Empty;

        /// <summary>
        /// is primary key flag is set on creation of an 
        /// PRIMARY KEY constraint
        /// </summary>
        public string is_primary_key = string.Empty;

        /// <summary>
        /// is unique constrain flag is set on creation of an 
        /// UNIQUE or PRIMARY KEY constraint
        /// </summary>
        public string is_unique_constraint = string.Empty;

        /// <summary>
        /// fill factor
        /// </summary>
        public string fill_factor = string.Empty;

        /// <summary>
        /// is paded flag
        /// </summary>
        public string is_padded = String.Empty;

        /// <summary>
        /// is disabled flag
        /// </summary>
        public string is_disabled = string.Empty;

        /// <summary>
        /// is hypothetical flag
        /// </summary>
        public string is_hypothetical = string.Empty;

        /// <summary>
        /// allow row locks flag
        /// </summary>
        public string allow_row_locks = string.Empty;

        /// <summary>
        /// allow page locks flag
        /// </summary>
        public string allow_page_locks = string.Empty;
    }
}
