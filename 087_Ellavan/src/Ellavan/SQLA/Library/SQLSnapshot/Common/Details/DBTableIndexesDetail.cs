using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Table Indexes
    /// </summary>
    public class DBTableIndexesDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_TableIndexes for every index detail.
            get
            {
                return DetailsType.DB_TableIndexes;
            }
        }

        /// <summary>
        /// is_unique_constraint and is_disabled are bools that default to false, while the other
        /// flags are strings that start empty. The two column lists start empty.
        /// </summary>
        public DBTableIndexesDetail()
        {

        }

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
        ///  index ID
        /// </summary>
        public string index_id = string.Empty;

        /// <summary>
        /// type
        /// </summary>
        public string type = string.Empty;

        /// <summary>
        /// type decription
        /// </summary>
        public string type_desc = string.Empty;

        /// <summary>
        /// is unique
        /// </summary>
        public string is_unique = String.Empty;

        /// <summary>
        /// is unique constrain flag is set on creation of an 
        /// UNIQUE or PRIMARY KEY constraint
        /// </summary>
        public bool is_unique_constraint;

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
        public string is_primary_key = String.Empty;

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
        public bool is_disabled;

        /// <summary>
        /// is hypothetical flag
        /// </summary>
        public string is_hipothetical = String.Empty;

        /// <summary>
        /// allow row locks flag
        /// </summary>
        public string allow_row_locks = string.Empty;

        /// <summary>
        /// allow page locks flag
        /// </summary>
        public string allow_page_locks = string.Empty;

        /// <summary>
        /// Included columns
        /// </summary>
        public List<string> includedColumns = new List<string>();

        /// <summary>
        /// Index key columns
        /// </summary>
        public List<string> indexKeyColumns = new List<string>();
    }
}
