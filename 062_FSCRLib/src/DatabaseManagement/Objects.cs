/*
 * Holds records of changes to objects identified by path, type and GUID, and groups of such
 * records. FSChangeElem stores one change: its change and event kind, object identity, security
 * descriptor, an untyped details list, and a table of who made the change mapped to when. It also
 * renders itself as text and strips a UNC server prefix from a path. FSChanges pairs an untyped
 * change list with per-kind success and failure counters and a server name, while FSObjects
 * bundles typed lists of change and access elements for serialization.
 */
using System;

namespace FSCRLib.DatabaseManagement
{
    #region FSChangeElem

    /// <summary>
    /// Serialization covers the whole object graph, so every object placed in arrDetails or
    /// hWhoChanged must itself be serializable or serializing the element fails.
    /// </summary>
    [Serializable]
    public class FSChangeElem //contains info about single change
    {
        public PrivaLio.DataBase.ChangeType ctChangeType;
        /// <summary>
        /// A new element counts as a successful event until a caller sets another value.
        /// </summary>
        public EventType ctEventType = EventType.etSuccess;
        public string strObjectType, strObjectPath, strObjectPath_Local, strObjectGuid;
        public System.Collections.ArrayList arrDetails;
        public string SecurityDescriptor, DateCreated;
        public string Source;
        public string WhenChanged;
        public DateTime when;
        /// <summary>
        /// Keys are rendered as text by GetWhoChangedString; values are shown as times only when
        /// they are DateTime.
        /// </summary>
        public System.Collections.Hashtable hWhoChanged;
        public long ww_timespamp;

        public FSChangeElem()
        {
            arrDetails = new System.Collections.ArrayList();
            when = DateTime.MinValue;
            hWhoChanged = new System.Collections.Hashtable();
        }

        /// <summary>
        /// New ArrayList and Hashtable instances are filled entry by entry, so adding or removing
        /// entries on the copy leaves the source untouched, though the entry objects themselves are
        /// shared.
        /// </summary>
        public FSChangeElem(FSChangeElem fsce)
        {
            this.ctChangeType = fsce.ctChangeType;
            this.strObjectType = fsce.strObjectType;
            this.strObjectPath = fsce.strObjectPath;
            this.strObjectPath_Local = fsce.strObjectPath_Local;
            this.strObjectGuid = fsce.strObjectGuid;
            this.SecurityDescriptor = fsce.SecurityDescriptor;
            this.arrDetails = new System.Collections.ArrayList();
            foreach (Object o in fsce.arrDetails)
                this.arrDetails.Add(o);

            this.WhenChanged = fsce.WhenChanged;
            this.when = fsce.when;
            this.ww_timespamp = fsce.ww_timespamp;
            this.hWhoChanged = new System.Collections.Hashtable();
            foreach (System.Collections.DictionaryEntry de in fsce.hWhoChanged)
                this.hWhoChanged[de.Key] = de.Value;

            this.Source = fsce.Source;
        }


        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            // An exception while building the lines, such as from GetWhoChangedString, ends up as
            // its message in the text instead of propagating, and the lines appended before it are
            // kept.
            try
            {
                sb.AppendLine(@"ChangeType = " + this.ctChangeType);
                sb.AppendLine(@"EventType = " + this.ctEventType);
                sb.AppendLine(@"DateCreated = " + this.DateCreated);
                sb.AppendLine(@"WhoChanged = " + this.GetWhoChangedString(true));
                sb.AppendLine(@"SecurityDescriptor = " + this.SecurityDescriptor);
                sb.AppendLine(@"strObjectGuid = " + this.strObjectGuid);
                sb.AppendLine(@"strObjectPath = " + this.strObjectPath);
                sb.AppendLine(@"strObjectPath_Local = " + this.strObjectPath_Local);
                sb.AppendLine(@"strObjectType = " + this.strObjectType);
                sb.AppendLine(@"when = " + this.when);
                sb.AppendLine(@"WhenChanged = " + this.WhenChanged);
                sb.AppendLine(@"ww_timespamp = " + this.ww_timespamp);

            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message);
            }

            return sb.ToString();

        }

        public string GetWhoChangedString(bool bOmitHtmlTags)
        {
            string whoChanged;
            string whoChanged_item;
            bool bDisplayTime = false;

            // With a single changer the time is left out; times appear only when several entries
            // must be told apart.
            if (this.hWhoChanged.Count > 1)
                bDisplayTime = true;

            whoChanged = string.Empty;

            // Entries come out in Hashtable enumeration order, which need not match insertion
            // order.
            foreach (System.Collections.DictionaryEntry dic in this.hWhoChanged)
            {
                whoChanged_item = dic.Key.ToString();

                if (bDisplayTime && dic.Value != null && dic.Value.GetType() == typeof(System.DateTime))
                {
                    DateTime dt = (System.DateTime)dic.Value;
                    // ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local one
                    // unchanged.
                    dt = dt.ToLocalTime();
                    whoChanged_item += " " + dt.ToString() + " ";
                }


                // With keys userA and userB and bOmitHtmlTags true, the result is "userA <time>
                // and userB <time> "; with false the separator is "<br/> ", and an empty table
                // gives an empty string.
                if (string.IsNullOrEmpty(whoChanged))
                    whoChanged = whoChanged_item;
                else
                    if (bOmitHtmlTags)
                    whoChanged = whoChanged + " and " + whoChanged_item;
                else
                    whoChanged = whoChanged + "<br/> " + whoChanged_item;
            }
            return whoChanged;
        }

        public string GetPathWithoutServerName(string fullPath, string serverName)
        {
            if (string.IsNullOrEmpty(fullPath))
                return fullPath;

            if (serverName == null)
                return fullPath;

            if (string.IsNullOrEmpty(serverName))
                return fullPath;

            // The match ignores case; for fullPath \\srv1\share\a and serverName srv1 it skips 4+2
            // characters and returns \share\a.
            if (fullPath.StartsWith(@"\\" + serverName, StringComparison.OrdinalIgnoreCase))
                return fullPath.Substring(serverName.Length + 2);

            return fullPath;
        }
    }
    #endregion

    #region class FSChanges
    /// <summary>
    /// Unlike the other two classes this one is not marked serializable, and its changes list is
    /// untyped.
    /// </summary>
    public class FSChanges
    {
        public System.Collections.ArrayList changes;
        public long added, removed, modified;
        public long failtureAdded, failtureRemoved, failtureModified;
        public string strServerName;

        public FSChanges()
        {
            this.changes = new System.Collections.ArrayList();
        }
    }
    #endregion

    #region class FSObjects
    [Serializable]
    public class FSObjects
    {
        public System.Collections.Generic.List<FSChangeElem> fso_changes = new System.Collections.Generic.List<FSChangeElem>();
        public System.Collections.Generic.List<FSAccessElem> fso_access = new System.Collections.Generic.List<FSAccessElem>();

        public FSObjects() { }

        /// <summary>
        /// The given lists are stored as references, not copied, so later changes made through the
        /// caller's lists show here, and a null argument replaces the default empty list.
        /// </summary>
        public FSObjects(System.Collections.Generic.List<FSChangeElem> m_list,
                         System.Collections.Generic.List<FSAccessElem> m_list_access)
        {
            this.fso_changes = m_list;
            this.fso_access = m_list_access;
        }
    }
    #endregion
}
