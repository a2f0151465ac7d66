using System.Collections.Generic;
using PrivaLio.DataBase.AD;

namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
    public static class ActiveDirectoryChangesService
    {
        /// <summary>
        /// A detail marked deleted had its attribute removed: it keeps its old value and has no new one.
        /// </summary>
        public static void Applay_bDeleted(IList<ADChangeElem> changes)
        {
            foreach (ADChangeElem element in changes)
            {
                foreach (ADChangeDetails details in element.arrDetails)
                {
                    if (details.bDeleted)
                    {
                        details.strNewVal = string.Empty;
                        details.strNewValOrigin = string.Empty;
                        details.bNewEmpty = true;
                    }
                }
            }
        }
    }
}
