/*
 * Pairs a set of audit operations with the exception, if any, raised while applying them, so both
 * can be reported together; CompositeConfigurationHandler passes this status on to every
 * OnReceiverUpdate handler.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal struct AuditOperationsStatus<TAuditOperation>
    {
        #region Factory methods

        public static AuditOperationsStatus<TAuditOperation> Create(HashSet<TAuditOperation> operations, Exception ex)
        {
            return new AuditOperationsStatus<TAuditOperation>(operations.Clone(CreateStrategy.CreateNoCopy), ex);
        }
        #endregion

        #region Initialization
        private AuditOperationsStatus(HashSet<TAuditOperation> operations, Exception ex)
            : this()
        {
            RelatedOperations = operations;
            Exception = ex;
        }
        #endregion

        #region Properties



        public HashSet<TAuditOperation> RelatedOperations { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// True only when no exception was recorded, so a status created with a null exception
        /// counts as applied.
        /// </summary>
        public bool IsApplied { get { return Exception == null; } }


        #endregion



    }
}
