using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели User 
    /// </summary>
    public class DBUserDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_User for every database user detail.
            get
            {
                return DetailsType.DB_User;
            }
        }

        /// <summary>
        /// The four lists start empty, so roles, schemas, securables and ext_properties can be
        /// appended to directly.
        /// </summary>
        public DBUserDetail()
        {

        }

        /// <summary>
        /// Principal ID
        /// </summary>
        public string principal_id = string.Empty;

        /// <summary>
        /// Default schema
        /// </summary>
        public string default_schema_name = string.Empty;

        /// <summary>
        /// Created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// External properties
        /// </summary>
        public  List<string> ext_properties = new List<string>();

        /// <summary>
        /// Securables
        /// </summary>
        public List<string> securables = new List<string>();

        /// <summary>
        /// Owned schema
        /// </summary>
        public List<string> schemas = new List<string>();

        /// <summary>
        /// Roles
        /// </summary>
        public List<string> roles = new List<string>();
    }
}
