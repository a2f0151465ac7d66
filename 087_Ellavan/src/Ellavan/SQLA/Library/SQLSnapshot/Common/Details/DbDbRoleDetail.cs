using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели DB Role 
    /// </summary>
    public class DbDbRoleDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_Db_Role for every database role detail.
            get
            {
                return DetailsType.DB_Db_Role;
            }
        }

        /// <summary>
        /// The members, schemas, securables and ext_properties lists start empty and are never
        /// null.
        /// </summary>
        public DbDbRoleDetail()
        {

        }

        /// <summary>
        /// Principal ID
        /// </summary>
        public string principal_id = string.Empty;

        /// <summary>
        /// Owner
        /// </summary>
        public string owner = string.Empty;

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
        public List<string> ext_properties = new List<string>();

        /// <summary>
        /// Securables
        /// </summary>
        public List<string> securables = new List<string>();

        /// <summary>
        /// Owned schema
        /// </summary>
        public List<string> schemas = new List<string>();

        /// <summary>
        /// Members
        /// </summary>
        public List<string> members = new List<string>();

    }
}
