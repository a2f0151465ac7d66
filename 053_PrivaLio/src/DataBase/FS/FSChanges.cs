/*
 * Models file-system access records: FSAccessElem is one accessed item with its event type, paths,
 * who and access times, and FSAccesses collects such elements with success and failure counts.
 * Access times are stored as the keys of hWhenChanged. The formatting methods sort those keys and
 * join them into strings, either converted to local time or as stored.
 */
using System;
using System.Collections;
using System.Text;


namespace PrivaLio.DataBase.FS
{
    [Serializable]
	public class FSAccessElem
	{
        public EventType etEventType;
        public string strObjectType;
        public string strObjectPath;
        public string strObjectPath_Local;
        public string strObjectGuid;
        public ArrayList arrDetails;
        public string WhoChanged;
        /// <summary>
        /// Keys are the access DateTimes; the values are not read here.
        /// </summary>
        public Hashtable hWhenChanged;
        public long countEvents;

        public FSAccessElem()
        {
            this.arrDetails = new ArrayList();
            this.hWhenChanged = new Hashtable();
        }

        /// <summary>
        /// Multi-line summary of the access. If building a line throws, the exception message is
        /// appended instead and the lines built so far are kept.
        /// </summary>
        public override string ToString()
        {
	        StringBuilder sb = new StringBuilder();
	        try
	        {
		        sb.AppendLine("Number of events: " + countEvents.ToString());
		        sb.AppendLine("Action: " + etEventType.ToString());
		        sb.AppendLine("When: " + GetWhenAccessedString(true));
		        sb.AppendLine("Guid: " + strObjectGuid);
		        sb.AppendLine("Server path: " + strObjectPath);
		        sb.AppendLine("Local path: " + strObjectPath_Local);
		        sb.AppendLine("Item type: " + strObjectType);
		        sb.AppendLine("Who: " + WhoChanged);
	        }
	        catch(Exception e)
	        {
		        sb.AppendLine(e.Message);
	        }
	        return sb.ToString();
        }

        /// <summary>
        /// Returns the access times in ascending order; every key must be a DateTime.
        /// </summary>
        public System.Collections.Generic.List<DateTime> GetWhenAccessedList()
        {
            System.Collections.Generic.List<DateTime> lRes = new System.Collections.Generic.List<DateTime>();
            foreach (DictionaryEntry de in hWhenChanged)
            {
                lRes.Add((DateTime)de.Key);
            }

            lRes.Sort();
            return lRes;
        }
        /// <summary>
        /// Sorts the access times and joins them in local time, with ", " when bOmitHtmlTags is
        /// true and otherwise a comma and a line break. An entry whose cast throws is skipped, and
        /// an empty table gives an empty string.
        /// </summary>
        public string GetWhenAccessedString(bool bOmitHtmlTags)
        {
            string str = string.Empty;
            ArrayList arrAccDates = new ArrayList();
            foreach (DictionaryEntry de in hWhenChanged)
            {
                arrAccDates.Add(de.Key);
            }
            arrAccDates.Sort();
            for (int i = 0; i < arrAccDates.Count; i++)
            {
                try
                {
                    DateTime dtWhenAccessed = (DateTime)arrAccDates[i];
                    dtWhenAccessed = dtWhenAccessed.ToLocalTime();
                    string whenaccessed = dtWhenAccessed.ToString();
                    if (string.IsNullOrEmpty(str))
                        str = whenaccessed;
                    else if (bOmitHtmlTags)
                        str = str + ", " + whenaccessed;
                    else
                        str = str + "," + System.Environment.NewLine + whenaccessed;
                }
                catch (Exception)
                {
                }
            }
            // In markup mode any "<br>" left in the text becomes a line break.
            if (!bOmitHtmlTags)
                str = str.Replace("<br>", System.Environment.NewLine);
            return str;
        }

        /// <summary>
        /// Like GetWhenAccessedString in markup mode, but prints each time as stored, without
        /// ToLocalTime.
        /// </summary>
        public string GetWhenAccessedStringUTC()
        {
            string str = string.Empty;
            ArrayList arrAccDates = new ArrayList();
            foreach (DictionaryEntry de in hWhenChanged)
            {
                arrAccDates.Add(de.Key);
            }
            arrAccDates.Sort();
            for (int i = 0; i < arrAccDates.Count; i++)
            {
                try
                {
                    string whenaccessed = ((DateTime)arrAccDates[i]).ToString();
                    if (string.IsNullOrEmpty(str))
                        str = whenaccessed;
                    else
                        str = str + "," + System.Environment.NewLine + whenaccessed;
                }
                catch (Exception)
                {
                }
            }

            str = str.Replace("<br>", System.Environment.NewLine);
            return str;
        }

        /// <summary>
        /// Strips a leading \\ plus the server name, matched case-insensitively; e.g.
        /// "\\srv\share\a" with "srv" gives "\share\a". An empty server name or path, or no match,
        /// returns fullPath unchanged.
        /// </summary>
        public string GetPathWithoutServerName(string fullPath, string serverName)
        {
            if (!string.IsNullOrEmpty(serverName))
            {
                if (!string.IsNullOrEmpty(fullPath))
                {
                    if (fullPath.StartsWith(@"\\" + serverName, StringComparison.OrdinalIgnoreCase))
                        return fullPath.Substring(serverName.Length + 2);
                }
            }

            return fullPath;
        }
    }

    /// <summary>
    /// Collection of access elements with success and failure counters; nothing in this class
    /// updates the counters.
    /// </summary>
    public class FSAccesses
	{
		public ArrayList changes;
		public long success;
		public long failure;
        public string strServerName;
        public string pathDump;

        public FSAccesses()

        {
            this.changes = new ArrayList();

        }
    }
}
