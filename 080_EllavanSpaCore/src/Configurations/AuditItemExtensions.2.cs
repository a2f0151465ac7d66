using System;
using System.Linq;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static partial class AuditItemExtensions
    {
        /// <summary>
        /// Removes from the farm tree every item of the type the predicate accepts, children
        /// before their parents, so a parent emptied by the removal can be removed in turn.
        /// </summary>
        public static void RemoveChildIf<T>(this FarmAuditItem item, Func<T, bool> predicate) where T : AuditItem
        {
            foreach (var webApp in item.WebApps)
            {
                foreach (var site in webApp.Sites)
                {
                    foreach (var web in site.Webs)
                    {
                        foreach (var list in web.Lists)
                        {
                            list.ListItems.RemoveWhere(x => Accepts(x, predicate));
                        }
                        web.Lists.RemoveWhere(x => Accepts(x, predicate));
                    }
                    site.Webs.RemoveWhere(x => Accepts(x, predicate));
                }
                webApp.Sites.RemoveWhere(x => Accepts(x, predicate));
            }
            item.WebApps.RemoveWhere(x => Accepts(x, predicate));
        }

        private static bool Accepts<T>(AuditItem x, Func<T, bool> predicate) where T : AuditItem
        {
            var typed = x as T;
            return typed != null && predicate(typed);
        }
    }
}
