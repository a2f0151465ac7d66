using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Application Role
    /// </summary>
    public class DBAppRoleDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_App_Role; DBDetail adds the database name and id for this role.
            get
            {
                return DetailsType.DB_App_Role;
            }
        }

        /// <summary>
        /// List fields start empty, so securables, schemas and ext_properties can be appended to
        /// without a null check.
        /// </summary>
        public DBAppRoleDetail()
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
        /// Create date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Modify date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// Securables
        /// </summary>
        public List<string> securables = new List<string>();
        /// <summary>
        /// Owned schema
        /// </summary>
        public List<string> schemas = new List<string>();
        /// <summary>
        /// Starts empty, like the other lists, so a role with no extended properties gives an empty
        /// list rather than null.
        /// </summary>
        public List<string> ext_properties = new List<string>();
    }
}
