/*
 * Base audit model holding the security operations shared by all levels, with protected helpers to
 * take them from another model and to write them onto a SharePointAuditItem; derived models call
 * these before handling their own operation sets.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class SharePointObjectOperationsModel
    {
        #region Construction

        protected SharePointObjectOperationsModel()
        {
            // Starts from the type's default value until Assign or the public setter replaces it.
            SecurityOperations = default(SecurityOperations);
        }

        #endregion

        #region Methods

        protected void Assign(SharePointObjectOperationsModel source)
        {
            if (source == null) throw new ArgumentNullException("source");
            SecurityOperations = source.SecurityOperations;
        }

        protected void CopyOperations(SharePointAuditItem dest)
        {
            if (dest == null) throw new ArgumentNullException("dest");
            dest.Security = SecurityOperations;
        }

        #endregion

        #region Properties

        public SecurityOperations SecurityOperations { get; set; }

        #endregion
    }
}
