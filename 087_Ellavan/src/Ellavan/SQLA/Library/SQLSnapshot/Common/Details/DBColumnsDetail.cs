using System;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Columns
    /// </summary>
    public class DBColumnsDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_Column; the same type is not used for view columns, which have their own
            // class.
            get
            {
                return DetailsType.DB_Column;
            }
        }

        /// <summary>
        /// Most flags are kept as strings as read, but is_computed and primary_key are real bools
        /// that default to false.
        /// </summary>
        public DBColumnsDetail()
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
        ///  column ID
        /// </summary>
        public string column_id = string.Empty;

        /// <summary>
        /// System type
        /// </summary>
        public string system_type = string.Empty;

        /// <summary>
        /// Max length
        /// </summary>
        public string max_length = string.Empty;

        /// <summary>
        /// Precision
        /// </summary>
        public string precision = string.Empty;

        /// <summary>
        /// Scale
        /// </summary>
        public string scale = string.Empty;

        /// <summary>
        /// Collation name
        /// </summary>
        public string collation_name = string.Empty;

        /// <summary>
        ///  nullable
        /// </summary>
        public string is_nullable = string.Empty;

        /// <summary>
        /// Is ansi padded
        /// </summary>
        public string is_ansi_padded = string.Empty;

        /// <summary>
        /// Computed
        /// </summary>
        public bool is_computed = false;

        /// <summary>
        /// Computed text
        /// </summary>
        public string computed_text = string.Empty;

        /// <summary>
        /// Full text
        /// </summary>
        public string full_text = String.Empty;

        /// <summary>
        /// Xml namespace
        /// </summary>
        public string xml_namespace = string.Empty;

        /// <summary>
        /// Xml namespace schema
        /// </summary>
        public string xml_namespace_schema = string.Empty;

        /// <summary>
        /// Xml collection id
        /// </summary>
        public string xml_collection_id = string.Empty;

        /// <summary>
        ///  rule
        /// </summary>
        public string rule = string.Empty;

        /// <summary>
        ///  rule schema
        /// </summary>
        public string rule_schema = string.Empty;

        /// <summary>
        ///  default
        /// </summary>
        public string default_constraint = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        ///  created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        ///  is identity
        /// </summary>
        public string is_identity = string.Empty;

        /// <summary>
        ///  seed value
        /// </summary>
        public string seed_value = string.Empty;

        /// <summary>
        ///  increment value
        /// </summary>
        public string increment_value = string.Empty;

        /// <summary>
        ///  last value
        /// </summary>
        public string last_value = string.Empty;

        /// <summary>
        /// Is not for replication
        /// </summary>
        public string is_not_for_replication = string.Empty;

        /// <summary>
        /// Primary key
        /// </summary>
        public bool primary_key = false;
    }
}
