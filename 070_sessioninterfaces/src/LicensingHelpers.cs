using PrivaLio;
using System.Collections.Generic;

namespace sessioninterfaces
{
    /// <summary>
    /// Returns a count computed from the licensed items it is given.
    /// </summary>
    public delegate int LicensedItemsCounter(List<LicensedItem> items);
}
