/*
 * Decides whether audit operation results carry errors, walking from an update result to its
 * removed and added configuration statuses and from there to each object, operation, security,
 * view and retention status. A single operation status fails when its ErrorMessages list is
 * non-empty. The same test filters a sequence of statuses down to the set of operations that
 * succeeded. Every overload throws ArgumentNullException on a null argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static class OperationStatusExtensions
    {
        internal static HashSet<T> GetSuccessOperations<T>(this IEnumerable<OperationStatus<T>> x)
        {
            // A status counts as successful only when it has no error messages; ToHashSet
            // collapses duplicates, so two clean statuses for one operation give one entry.
            return x.Where(status => !IsContainsError(status)).Select(status => status.Operation).ToHashSet();
        }

        public static bool IsContainsError(IEnumerable<AuditOperationStatus> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            return list.Any(IsContainsError);
        }

        internal static bool IsContainsError<T>(this OperationStatus<T> x)
        {
            if (x == null) throw new ArgumentNullException("x");
            return x.ErrorMessages.Count > 0;
        }

        /// <summary>
        /// An update result fails where its removed or added side holds an error (005).
        /// </summary>
        public static bool IsContainsError(this AuditConfigurationItemUpdateResult x)
        {
            if (x == null) throw new ArgumentNullException("x");
            return IsContainsError(x.RemovedConfiguration) || IsContainsError(x.AddedConfiguration);
        }

        internal static bool IsContainsError(this AuditConfigurationItemStatus x)
        {
            if (x == null) throw new ArgumentNullException("x");
            // The first failing check returns true without evaluating the rest.
            if (x.IsObjectError() || IsContainsError(x.Operations)) return true;

            if (!x.SecurityOperations.Any(IsContainsError<SecurityOperations>))
            {
                // A null ViewOperation or AuditLogRetention means there is nothing to check, so it
                // does not count as an error.
                return (x.ViewOperation != null && IsContainsError(x.ViewOperation))
                       || (x.AuditLogRetention != null && IsContainsError(x.AuditLogRetention));
            }
            else
            {
                return true;
            }
        }
    }
}
