/*
 * Plain data holders for CRVM change records: CRVMChangeDetails for one property, CRVMChangeElem
 * for one object with its details and changers, and CRVMChanges for a paged list of elements with
 * counters and a configuration table. Only CRVMChangeElem has logic, turning its changer table
 * into a display string.
 */
using System;
using System.Collections;

namespace PrivaLio.DataBase.CRVM
{
    [Serializable]
    public class CRVMChangeDetails
    {
        public string strPropName = null;
        public string strOldVal = null;
        public bool bOldEmpty = false;
        public string strNewVal = null;
        public bool bNewEmpty = false;

        public string strPropType = null;

        public bool bMulti = false;

        public string WhenChanged = null;
        public string who;
        public DateTime when = DateTime.MinValue;
        public long ww_timespamp = 0;

        public bool bDeleted = false;

        public int num;

        public string strPropNameVMWare;

        public CRVMChangeDetails()
        {
        }
    }
    
    [Serializable]
    public class CRVMChangeElem
    {
        public ChangeType ctChangeType;
        public string strObjectType;
        public string strObjectPath;
        public string strObjectGuid;
        public ArrayList arrDetails;
        public string WhenChanged;
        /// <summary>
        /// Maps changer name to a value that is normally a DateTime; other values are listed by
        /// name only.
        /// </summary>
        public Hashtable hWhoChanged;
        public string who;
        public DateTime when;

        public Hashtable PropsTbl;

        public CRVMChangeElem()
        {
            arrDetails = new ArrayList();
            this.hWhoChanged = new Hashtable();
            this.when = DateTime.MinValue;

            this.PropsTbl = new Hashtable();
        }

        /// <summary>
        /// Joins changer names with ", " in Hashtable enumeration order, unsorted. With more than
        /// one changer, each DateTime value is appended in local time, giving e.g. "ann (at t1),
        /// bob (at t2)". One changer gives just the name, and an empty table gives an empty string.
        /// </summary>
        public string GetWhoChangedString()
        {
            string who_name;
            bool bAddDateToString = false;
            if (this.hWhoChanged.Count > 1)
                bAddDateToString = true;
            string res = string.Empty;
            foreach (DictionaryEntry h in this.hWhoChanged)
            {
                who_name = h.Key.ToString();
                if (bAddDateToString && h.Value != null && h.Value.GetType() == typeof(DateTime))
                    who_name = who_name + " (at " + ((DateTime)h.Value).ToLocalTime().ToString() + ")";
                if (string.IsNullOrEmpty(res))
                {
                    res = who_name;
                }
                else
                {
                    res = res + ", " + who_name;
                }
            }
            return res;
        }


    }
    
    [Serializable]
    public class CRVMChanges
    {
        public PaginatedList changes;

        public long added;
        public long removed;
        public long modified;

        public Hashtable conf_info;

        public CRVMChanges()
        {
            this.changes = new PaginatedList();
            this.conf_info = new Hashtable();
        }

        /// <summary>
        /// count is passed straight to the PaginatedList constructor.
        /// </summary>
        public CRVMChanges(int count)
        {
            this.changes = new PaginatedList(count);
            this.conf_info = new Hashtable();
        }

    }
}
