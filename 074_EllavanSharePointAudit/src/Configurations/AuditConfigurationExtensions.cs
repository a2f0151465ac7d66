/*
 * Merges one or more audit configurations into an existing destination configuration, in argument
 * order, using a single AuditConfigurationMerger.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal static class AuditConfigurationExtensions
    {
        public static void MergeWith(this AuditConfiguration dest, params AuditConfiguration[] configurations)
        {
            if (dest == null)
            {
                throw new System.ArgumentNullException("dest");
            }

            var merger = new AuditConfigurationMerger();
            // Order matters, because a later source's retention value replaces any value set by an
            // earlier one.
            configurations.ForEach(i => merger.Merge(i, dest));
        }
    }
}
