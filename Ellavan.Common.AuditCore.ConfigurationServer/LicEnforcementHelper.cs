using System.Collections.Generic;
using Ellavan.AuditCore;
using sessioninterfaces;

namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// The items a product's computer collections hold, as kept under the licence usage node:
    /// one child per product code, one child below it per collection, one child per licensed
    /// item (its name, with its Type attribute).
    /// </summary>
    public static class LicEnforcementHelper
    {
        /// <summary>
        /// The sum of what the counter gives for each collection's items; 0 when none are kept.
        /// </summary>
        public static int GetActualItemsForCompCollections(string productCode, LicensedItemsCounter counter)
        {
            int total = 0;
            using (IACNode usage = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(Constants.LicenseUsagePath))
            using (IACNode product = usage?.CheckChildByName(productCode))
            {
                for (uint i = 0; product != null && i < product.ChildCount; i++)
                {
                    IACNode collection = product.GetChildByIndex(i);
                    var items = new List<LicensedItem>();
                    for (uint j = 0; j < collection.ChildCount; j++)
                    {
                        IACNode item = collection.GetChildByIndex(j);
                        items.Add(new LicensedItem(item.Name, item.GetAttributeString("Type", string.Empty)));
                    }
                    total += counter(items);
                }
            }
            return total;
        }
    }
}
