using FSCRLib.NetAppFunctions.Helper.NonSdk;
using System.Collections.Generic;
using System.Management;

namespace FSCRLib
{
    /// <summary>
    /// Implements FS Audit licensing helper functionality.
    /// </summary>
    public class LicHelper
    {
        /// <summary>
        /// Returns pointer to the licensed items counter function supplied to the license management library.
        /// </summary>
        public static sessioninterfaces.LicensedItemsCounter ItemsCounter
        {
            // A new delegate is created on each read of the property.
            get { return new sessioninterfaces.LicensedItemsCounter(GetLicensedItemsCount); }
        }

        #region GetLicensedItemsCount
        /// <summary>
        /// Every item in the list counts as one licensed item; an empty list gives zero.
        /// </summary>
        internal static int GetLicensedItemsCount(List<sessioninterfaces.LicensedItem> list)
        {
            return list.Count;
        }
        #endregion

    }
}
