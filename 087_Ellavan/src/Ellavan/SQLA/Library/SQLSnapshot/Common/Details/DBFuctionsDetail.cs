using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Functions
    /// </summary>
    public class DBFuctionsDetail : DBDetail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always DB_Functions, whatever value the type field holds for the function.
            get
            {
                return DetailsType.DB_Functions;
            }
        }

        /// <summary>
        /// The permissions list starts empty, so a function with no permissions keeps an empty
        /// list.
        /// </summary>
        public DBFuctionsDetail()
        {

        }

        /// <summary>
        ///  object id
        /// </summary>
        public string object_id = string.Empty;

        /// <summary>
        ///  modified date
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// created date
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Function type
        /// </summary>
        public string type = string.Empty;

        /// <summary>
        /// Permission
        /// </summary>
        public List<string> permissions = new List<string>();
    }
}
