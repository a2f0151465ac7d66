/*
 * Supplies an equality comparer for AuditOperationModel that looks only at the Operation member,
 * and a helper that builds a HashSet with it. Such a set holds at most one model per operation,
 * whatever the models' other members hold; adding a second model with the same operation makes
 * HashSet.Add return false and keeps the first.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Services.Interfaces
{
    public class AuditOperationComparer<TAuditOperation, TOperationFilter> : IEqualityComparer<AuditOperationModel<TAuditOperation, TOperationFilter>>
        where TAuditOperation : struct, IComparable
        where TOperationFilter : IConvertible
    {
        private static readonly AuditOperationComparer<TAuditOperation, TOperationFilter> defaultComparer =
            new AuditOperationComparer<TAuditOperation, TOperationFilter>();

        /// <summary>
        /// Only Operation takes part; GetHashCode hashes the same member, so models that compare
        /// equal always land in the same bucket.
        /// </summary>
        public bool Equals(AuditOperationModel<TAuditOperation, TOperationFilter> x, AuditOperationModel<TAuditOperation, TOperationFilter> y)
        {
            return x.Operation.Equals(y.Operation);
        }

        public int GetHashCode(AuditOperationModel<TAuditOperation, TOperationFilter> obj)
        {
            return obj.Operation.GetHashCode();
        }

        /// <summary>
        /// The comparer has no instance fields, so one shared instance serves every set.
        /// </summary>
        public static AuditOperationComparer<TAuditOperation, TOperationFilter> Default
        {
            get
            {
                return defaultComparer;
            }
        }
    }

    public static class AuditOperationModelHelper
    {
        public static HashSet<AuditOperationModel<TAuditOperation, TOperationFilter>> CreateDefaultHashSet<TAuditOperation, TOperationFilter>()
            where TAuditOperation : struct, IComparable
            where TOperationFilter : IConvertible
        {
            return new HashSet<AuditOperationModel<TAuditOperation, TOperationFilter>>(
                AuditOperationComparer<TAuditOperation, TOperationFilter>.Default
            );
        }
    }
}
