/*
 * Records one server role as an id, create and modify dates as strings and a list of member names,
 * reporting Server_Role as its detailsType.
 */
using System.Collections.Generic;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    public class ServerRoleDetail : Detail
    {
        #region private properties
        #endregion
        #region public properties
        public string principal_id = string.Empty;
        public string create_date = string.Empty;
        public string modify_date = string.Empty;
        /// <summary>
        /// Starts empty, never null, so members can be added directly.
        /// </summary>
        public List<string> members = new List<string>();

        public ServerRoleDetail()
        {
        }
        public override Common.DetailsType detailsType
        {
            get { return DetailsType.Server_Role; }
        }
        #endregion
    }
}
