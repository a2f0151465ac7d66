/*
 * Reads and switches the View bit of SharePoint audit flags for site collections and web sites,
 * leaving every other audit flag as it was. Each setter reports its outcome to an
 * IViewAuditChangeHandler, passing the wrapper's key and any exception caught during the write.
 */
using System;
using Microsoft.SharePoint;
using Ellavan.SharePoint.Audit.Configurations;

namespace Ellavan.SharePoint.Audit
{
    static class AuditViewHelper
    {
        public static bool IsAuditView(SPSite site)
        {
            return (site.Audit.AuditFlags & SPAuditMaskType.View) != 0;
        }

        public static bool IsAuditView(SPWeb web)
        {
            return (web.Audit.AuditFlags & SPAuditMaskType.View) != 0;
        }

        /// <summary>
        /// Writes only when the View bit would change or force is set. The handler is called after
        /// a write or after any exception, and not at all when nothing changed; its second argument
        /// is always true.
        /// </summary>
        public static void SetAuditView(SiteWrapper site, bool value, IViewAuditChangeHandler handler, bool force)
        {
            Exception exception = null;
            bool updated = false;
            try
            {
                SPAuditMaskType flags = site.Get().Audit.AuditFlags;
                SPAuditMaskType newFlags = flags;
                if (value)
                {
                    newFlags |= SPAuditMaskType.View;
                }
                else
                {
                    // Clearing with the complement of View keeps all other audit flags set.
                    newFlags &= ~SPAuditMaskType.View;
                }
                if (force || newFlags != flags)
                {
                    site.Get().Audit.AuditFlags = newFlags;
                    site.Get().Audit.Update();
                    updated = true;
                }
            }
            catch (Exception e)
            {
                // A failure counts as an update so that the handler still learns of it through the
                // exception argument.
                updated = true;
                exception = e;
            }

            if (updated)
            {
                handler.OnViewUpdate(site.Key, true, exception);
            }
        }

        /// <summary>
        /// Unlike the SiteWrapper overload, this one always calls Update and always notifies the
        /// handler, whether or not the bit actually changed.
        /// </summary>
        public static void SetAuditView(WebSiteWrapper site, bool value, IViewAuditChangeHandler handler)
        {
            Exception exception = null;
            try
            {
                if (value)
                {
                    site.Get().Audit.AuditFlags |= SPAuditMaskType.View;
                }
                else
                {
                    site.Get().Audit.AuditFlags &= ~SPAuditMaskType.View;
                }
                site.Get().Audit.Update();
            }
            catch (Exception e)
            {
                exception = e;
            }
            handler.OnViewUpdate(site.Key, true, exception);
        }
    }
}
