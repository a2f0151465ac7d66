/*
 * Holds one traced change to a database object in public fields, with SetType turning a text label
 * into a ChangeType.
 */
using System;
using Ellavan.SQLA.Library.Common;


namespace Ellavan.SQLA.Library.SQLTrace
{
    public class SQLTraceEvent
    {
        /// <summary>
        /// Stays at the enum's default value until SetType receives a recognised label.
        /// </summary>
        public ChangeType ctChangeType;
        public String details = String.Empty;
        public string when = String.Empty;
        public string who = String.Empty;
        public string workstation = String.Empty;
        public string appName = String.Empty;
        /// <summary>
        /// Unlike the string fields above, these three start as null.
        /// </summary>
        public string strObjectType;
        public string strObjectPath;
        public string strObjectGuid;

        public SQLTraceEvent()
        {
        }

        public void SetType(String type)
        {
            // Matching is exact and case-sensitive: "ADD" sets ctAdd, but "add", null or any other
            // text matches no case and leaves ctChangeType unchanged.
            switch (type)
            {
                case ("ADD"):
                    this.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctAdd;
                    break;
                case ("RENAME"):
                    this.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctRename;
                    break;
                case ("MODIFY"):
                    this.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctModify;
                    break;
                case ("REMOVE"):
                    this.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctRemove;
                    break;
            }
        }

	}
}
