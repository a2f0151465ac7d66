/*
 * Maps the SecurityChange bit of a site's audit mask to and from SecurityOperations. SetSecurity
 * sets the bit for any value other than None and clears it for None. It writes the mask only when
 * the mask changes or force is set, then reports the outcome to an ISecurityAuditChangeHandler.
 */
using System;

using Microsoft.SharePoint;

using Ellavan.SharePoint.Audit.Configurations;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal class SecurityAuditHelper
    {
        public static void SetSecurity(SiteWrapper site, SecurityOperations operations,
            ISecurityAuditChangeHandler handler, bool force)
        {
            Exception error = null;
            bool isUpdated = false;
            try
            {
                SPAuditMaskType oldMask = site.Get().Audit.AuditFlags;
                SPAuditMaskType newMask = oldMask;
                if (operations != SecurityOperations.None)
                {
                    newMask |= SPAuditMaskType.SecurityChange;
                } else
                {
                    newMask &= ~SPAuditMaskType.SecurityChange;
                }
               
                // Example: the old mask lacks SecurityChange and operations is All, so newMask
                // differs and Update runs; if the bit is already set, nothing is written and the
                // handler is not called unless force is set.
                if (force || newMask != oldMask)
                {
                    site.Get().Audit.AuditFlags = newMask;
                    site.Get().Audit.Update();
                    isUpdated = true;
                }
            }
            catch (Exception err)
            {
                // A failure counts as an update so the handler receives the exception; it is not
                // rethrown.
                isUpdated = true;
                error = err;
            }
            
            if (isUpdated)
            {
                handler.OnSecurityUpdate(site.Key, operations, error);
            }
        }

        /// <summary>
        /// Only None and All can come back, since a single mask bit is checked.
        /// </summary>
        public static SecurityOperations GetSecurity(SPSite site)
        {
            if ((site.Audit.AuditFlags & SPAuditMaskType.SecurityChange) == 0)
            {
                return SecurityOperations.None;
            }

            return SecurityOperations.All;
        }
    }
}
