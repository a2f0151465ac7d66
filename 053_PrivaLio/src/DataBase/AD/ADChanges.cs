/*
 * Holds Active Directory change records in three layers: ADChangeDetails describes one changed
 * property, ADChangeElem groups the details of one object, and ADChanges holds a paged list of
 * elements plus per-type counters. Each layer keeps a who-changed table that maps a changer name
 * to a DateTime, and a where-changed table that maps the same name to a List<string> of locations.
 * ADChangeElem's Fill methods roll the detail-level tables and timestamps up to the object.
 * Refresh must run after the list changes for the counters to be right. Static helpers in
 * ADChanges turn the who and where tables into display strings, optionally stripped of HTML
 * markup.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.IO;

using System.Collections.Generic;
using System.DirectoryServices;
using PrivaLio;
using PrivaLio.DataBase.AD;
using PrivaLio.DataBase;
namespace PrivaLio.DataBase.AD
{
    /// <summary>
    /// One changed property of an object: its old and new values, who changed it and where, and
    /// per-change flags.
    /// </summary>
    [Serializable]
    public class ADChangeDetails
    {
        public string strPropName = String.Empty;
        public string strPropName_Full = String.Empty;
        public string strOldVal_Full = String.Empty;
        public string strOldVal = String.Empty;
        public bool bOldEmpty = false;
        public string strNewVal = String.Empty;
        public bool bNewEmpty = false;
        public bool bMulti;
        public string WhenChanged = String.Empty;
        /// <summary>
        /// Maps changer name to the DateTime of the change; GetWhoChangedString casts each value to
        /// DateTime.
        /// </summary>
        public Hashtable hWhoChanged = new Hashtable();
        /// <summary>
        /// Maps changer name to a List&lt;string&gt; of locations; CommonMethods.GetWhere reads
        /// every value as such a list.
        /// </summary>
        public Hashtable hWhereChanged = new Hashtable();
        public DateTime when = DateTime.MinValue;
        public long ww_timespamp;
        public bool bDeleted = false;
        public bool bShowOnlyPropName = false;
        public bool bValuesUnknown = false;
        public bool bShowNotChangedValue;
        public bool bIsDirSync = false;
        public bool bIsExchangeAAL;
        public bool bIsExchangeParameterAAL;
        public bool bRepeat = false;
        public bool bProcessed = false;
        public int intObjectPath = 0;
        
        public bool bFromEvent;
        public string strOmitDetail = String.Empty;
        public string strOldValOrigin = string.Empty;
        public string strNewValOrigin = string.Empty;
		public bool bNovalue;

        public ADChangeDetails()
        {
        }

        /// <summary>
        /// Copy constructor. Fields are copied one by one, so a new field must be added here too,
        /// or copies get its default value.
        /// </summary>
        public ADChangeDetails(ADChangeDetails adcd)
        {
            this.strPropName = adcd.strPropName;
            this.strPropName_Full = adcd.strPropName_Full;
            this.strOldVal_Full = adcd.strOldVal_Full;
            this.strOldVal = adcd.strOldVal;
            this.bOldEmpty = adcd.bOldEmpty;
            this.bShowNotChangedValue = adcd.bShowNotChangedValue;
            this.strNewVal = adcd.strNewVal;
            this.bNewEmpty = adcd.bNewEmpty;
            this.bMulti = adcd.bMulti;
            this.WhenChanged = adcd.WhenChanged;
            // Hashtable.Clone is shallow: the copy gets its own tables, but the List<string>
            // values in hWhereChanged stay shared with the source.
            this.hWhoChanged = (Hashtable)adcd.hWhoChanged.Clone();
            this.hWhereChanged = (Hashtable)adcd.hWhereChanged.Clone();
            this.when = adcd.when;
            this.ww_timespamp = adcd.ww_timespamp;
            this.bDeleted = adcd.bDeleted;
            this.bShowOnlyPropName = adcd.bShowOnlyPropName;
            this.bValuesUnknown = adcd.bValuesUnknown;
            this.bIsDirSync = adcd.bIsDirSync;
            this.bIsExchangeAAL = adcd.bIsExchangeAAL;
            this.bIsExchangeParameterAAL = adcd.bIsExchangeParameterAAL;
            this.bRepeat = adcd.bRepeat;
            this.bProcessed = adcd.bProcessed;
            this.intObjectPath = adcd.intObjectPath;
            this.strOldValOrigin = adcd.strOldValOrigin;
            this.strNewValOrigin = adcd.strNewValOrigin;
            this.bFromEvent = adcd.bFromEvent;
            this.strOmitDetail = adcd.strOmitDetail;
            this.bNovalue = adcd.bNovalue;
        }

        /// <summary>
        /// When no changer was recorded but locations were, rebuilds the who table from the where
        /// table's keys, stamping each with this change's time. Any failure is only traced, and
        /// entries added before it stay.
        /// </summary>
        public void RepairWhoHastables()
        {
            try
            {
                if (this.hWhoChanged != null && this.hWhoChanged.Count == 0 &&
                    this.hWhereChanged != null && this.hWhereChanged.Count > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Fixing ChangeDetail for " + strPropName_Full);
                    // Where keys are changer names, so each becomes a who entry; e.g. where
                    // {"ann": [...]} with when at 10:00 gives who {"ann": 10:00}.
                    foreach (string who in this.hWhereChanged.Keys)
                    {
                        hWhoChanged[who] = this.when;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning(string.Format("Cannot fix ChangeDetails: {0}", e.ToString()));
            }
        }
        /// <summary>
        /// Returns the comma-joined locations of all changers, or null when the where table is
        /// empty (GetWhere answers "-") or reading it throws.
        /// </summary>
        public string GetWhere()
        {
            string where = null;
            try
            {
                string where_short = CommonMethods.GetWhere(this.hWhereChanged);
                if (where_short == "-")
                {
                }
                else {
                    where = where_short;
                }
            }
            catch
            {
                where = null;
            }
            return where;
        }
        /// <summary>
        /// Two details are equal when their full property names match exactly, case-sensitively.
        /// This is an overload, not an override of object.Equals, so Hashtable and ArrayList
        /// lookups do not use it.
        /// </summary>
        public bool Equals(ADChangeDetails obj)
        {
            var other = obj;
            return strPropName_Full.Equals(other.strPropName_Full);
        }
    }
    /// <summary>
    /// One changed directory object with its property details, snapshots of its properties, and
    /// object-level who and where tables.
    /// </summary>
    [Serializable]
    public class ADChangeElem : ICloneable
    {
        public ChangeType ctChangeType;
        public string strObjectType = String.Empty;
        public string strObjectTypeInSchema = String.Empty;
        public string strObjectPath = String.Empty;
        public string strObjectPath_New = String.Empty;

        public string strObjectGuid = String.Empty;
        public string SecurityDescriptor = String.Empty;
        public string ObjectSid = String.Empty;
        public int EventDifferent;
        public bool AllDifferentsEquals;
        public bool bObjectPath;
        public bool bIsExchangeAAL;
        public bool bIsReferencedToAAL = false;
        /// <summary>
        /// Holds ADChangeDetails items; FillWhen, FillWhoHashtables and FillWhereHashtables cast
        /// every item to that type.
        /// </summary>
        public ArrayList arrDetails = new ArrayList();
        public Hashtable htObjProps = new Hashtable();
        public Hashtable htRWObjProps = new Hashtable();
        public string WhenChanged = String.Empty;
        /// <summary>
        /// Backing field for the hWhoChanged property; the copy constructor and the Fill methods go
        /// through the property.
        /// </summary>
        private Hashtable HWhoChanged = new Hashtable();
        public Hashtable hWhereChanged = new Hashtable();
        public DateTime when = DateTime.MinValue;
        public long ww_timespamp;

        public string objectstring = String.Empty;

        public RepFileHeader m_RepHeader = new RepFileHeader();

		public bool bRepeat = false;
		public bool bProcessed = false;



        public ADChangeElem()
        {
        }

        /// <summary>
        /// The lists and property tables are new containers, but the ADChangeDetails objects and
        /// property values in them are the same instances as in the source. EventDifferent and
        /// AllDifferentsEquals are not copied and start at their defaults.
        /// </summary>
        public ADChangeElem(ADChangeElem adce)
        {
            this.ctChangeType = adce.ctChangeType;

            this.strObjectType = adce.strObjectType;
            this.strObjectPath = adce.strObjectPath;
            this.strObjectPath_New = adce.strObjectPath_New;
            this.strObjectGuid = adce.strObjectGuid;
            this.SecurityDescriptor = adce.SecurityDescriptor;
            this.ObjectSid = adce.ObjectSid;
            this.bIsExchangeAAL = adce.bIsExchangeAAL;


            arrDetails = new ArrayList();
            foreach (object Elem in adce.arrDetails)
            {
                arrDetails.Add(Elem);
            }

            htObjProps = new Hashtable();
            foreach (DictionaryEntry Elem in adce.htObjProps)
            {
                htObjProps[Elem.Key] = Elem.Value;
            }

            htRWObjProps = new Hashtable();
            foreach (DictionaryEntry Elem in adce.htRWObjProps)
            {
                htRWObjProps[Elem.Key] = Elem.Value;
            }

            this.WhenChanged = adce.WhenChanged;

            this.hWhoChanged = (Hashtable)adce.hWhoChanged.Clone();
            this.hWhereChanged = (Hashtable)adce.hWhereChanged.Clone();

            this.when = adce.when;
            this.ww_timespamp = adce.ww_timespamp;

            this.objectstring = adce.objectstring;

            this.m_RepHeader = adce.m_RepHeader;

            this.strObjectTypeInSchema = adce.strObjectTypeInSchema;
            this.bObjectPath = adce.bObjectPath;
			this.bRepeat = adce.bRepeat;
			this.bProcessed = adce.bProcessed;
            this.bIsReferencedToAAL = adce.bIsReferencedToAAL;
        }

        /// <summary>
        /// Deep copy through BinaryFormatter, so unlike the copy constructor it duplicates the
        /// details too. Every object reachable from the element must be serializable, or Serialize
        /// throws.
        /// </summary>
        public object Clone()
        {
            ADChangeElem c = (ADChangeElem)CloneBySerialization(this);
            return c;
        }

        private ADChangeElem CloneBySerialization(ADChangeElem a)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            ADChangeElem b = null;
            using (MemoryStream ms = new MemoryStream())
            {
                f.Serialize(ms, a);
                // Rewind to the start so Deserialize reads what was just written.
                ms.Position = 0;
                b = (ADChangeElem)f.Deserialize(ms);
            }
            return b;
        }

        /// <summary>
        /// Same rule as ADChangeDetails.GetWhere: null when there are no locations or the lookup
        /// throws.
        /// </summary>
        public string GetWhere()
        {
            string where = null;
            try
            {
                string where_short = CommonMethods.GetWhere(this.hWhereChanged);
                if (where_short == "-")
                {
                }
                else {
                    where = where_short;
                }
            }
            catch
            {
                where = null;
            }
            return where;
        }

        /// <summary>
        /// Object-level form of the detail repair: with an empty who table and a non-empty where
        /// table, each where key is added as a changer stamped with this.when.
        /// </summary>
        public void RepairWhoHastables()
        {
            try
            {
                if (this.hWhoChanged != null && this.hWhoChanged.Count == 0 &&
                    this.hWhereChanged != null && this.hWhereChanged.Count > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Fixing ChangeElem for each node " + strObjectPath_New);
                    foreach (string who in this.hWhereChanged.Keys)
                    {
                        hWhoChanged[who] = this.when;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning(string.Format("Cannot fix ChangeDetails: {0}", e.ToString()));
            }
        }
        /// <summary>
        /// Copies entries into htRWObjProps with Hashtable.Add, which throws ArgumentException on a
        /// key already present; entries added before the duplicate stay.
        /// </summary>
        public void AddProperties(Hashtable properties)
        {
            foreach (DictionaryEntry de in properties)
                this.htRWObjProps.Add(de.Key, de.Value);
        }

        public System.Collections.Hashtable hWhoChanged
        {
            get
            {
                System.Collections.Hashtable tw = this.HWhoChanged;
                return tw;
            }
            set
            {
                this.HWhoChanged = value;
            }
        }

        /// <summary>
        /// Sets when to the latest detail time, only if it is still unset; e.g. details at 09:00
        /// and 11:30 give 11:30. With no details, or with all details unset, it stays
        /// DateTime.MinValue.
        /// </summary>
        public void FillWhen()
        {
            if (this.when == System.DateTime.MinValue)
            {
                foreach (ADChangeDetails adc in this.arrDetails)
                {
                    if (adc.when > this.when)
                        this.when = adc.when;
                }
            }
        }

        /// <summary>
        /// For modifications that have details, builds the object's who table as the union of the
        /// details' who tables.
        /// </summary>
        public void FillWhoHashtables()
        {
            if (this.ctChangeType == ChangeType.ctModify && this.arrDetails.Count > 0)
            {
                System.Collections.Hashtable htWho = new System.Collections.Hashtable();
                foreach (ADChangeDetails adc in this.arrDetails)
                {
                    foreach (string who in adc.hWhoChanged.Keys)
                    {
                        // The first detail that names a changer decides its timestamp; later
                        // details with the same name are ignored, even if their time is later.
                        if (!htWho.ContainsKey(who))
                            htWho[who] = adc.hWhoChanged[who];
                    }
                }
                // An existing table is replaced whenever the union has entries, and also when it
                // was empty. A non-empty table is kept only when no detail names anyone.
                if (this.hWhoChanged.Count == 0 || htWho.Count > 0)
                    this.hWhoChanged = htWho;
            }
        }

        /// <summary>
        /// Merges the details' where tables into one list of locations per changer, for any change
        /// type, without duplicate locations.
        /// </summary>
        public void FillWhereHashtables()
        {
            if (this.arrDetails.Count > 0)
            {
                System.Collections.Hashtable htWhere = new System.Collections.Hashtable();
                foreach (ADChangeDetails adc in this.arrDetails)
                {
                    foreach (string where in adc.hWhereChanged.Keys)
                    {
                        if (htWhere.ContainsKey(where))
                        {
                            // Merging adds into the list already stored under this key, which is
                            // the first detail's own List instance, so that detail's list grows
                            // too.
                            List<string> l1 = (List<string>)adc.hWhereChanged[where];
                            List<string> l3 = (List<string>)htWhere[where];
                            foreach (string s in l1)
                            {
                                if (!l3.Contains(s)) l3.Add(s);
                            }
                            htWhere[where] = l3;
                        }
                        else
                        {
                            // The detail's list is stored by reference, not copied.
                            List<string> l2 = (List<string>)adc.hWhereChanged[where];
                            htWhere[where] = l2;
                        }
                    }
                }
                // Same replacement rule as in FillWhoHashtables.
                if (this.hWhereChanged.Count == 0 || htWhere.Count > 0)
                    this.hWhereChanged = htWhere;
            }
        }
    }

    /// <summary>
    /// Paged collection of ADChangeElem items, a table of deleted objects, and counts of added,
    /// removed and modified elements.
    /// </summary>
    [Serializable]
    public class ADChanges
    {
        public PaginatedList changes;
        public Hashtable deleted_objects;

        /// <summary>
        /// These counters are only recomputed by Refresh.
        /// </summary>
        public long added;
        public long removed;
        public long modified;

        public ADChanges()
        {
            this.changes = new PaginatedList();
            this.deleted_objects = new Hashtable();
        }

        public ADChanges(int pageSize)
        {
            this.changes = new PaginatedList(pageSize);
            this.deleted_objects = new Hashtable();
        }

        /// <summary>
        /// Recounts from scratch; elements with any other ChangeType value are not counted.
        /// </summary>
        public void Refresh()
        {
            this.added = 0;
            this.removed = 0;
            this.modified = 0;
            foreach (ADChangeElem adce in this.changes)
            {
                switch (adce.ctChangeType)
                {
                    case ChangeType.ctModify:
                        { this.modified++; break; }
                    case ChangeType.ctAdd:
                        { this.added++; break; }
                    case ChangeType.ctRemove:
                        { this.removed++; break; }
                }
            }
        }

        /// <summary>
        /// Joins the first location of each changer with ", "; a null table gives "-" and an empty
        /// one gives an empty string. Order follows Hashtable enumeration.
        /// </summary>
        public static string GetWhereChangedString(System.Collections.Hashtable hWhereChange)
        {
            if (hWhereChange == null) return "-";
            string sRes = System.String.Empty;
            foreach (DictionaryEntry de in hWhereChange)
            {
                if (!string.IsNullOrEmpty(sRes)) sRes += ", ";
                sRes += ((System.Collections.Generic.List<string>)de.Value)[0].ToString();
            }
            return sRes;
        }

        /// <summary>
        /// Builds a list of changers sorted by time, oldest first, merging names that differ only
        /// in case.
        /// </summary>
        public static string GetWhoChangedString(System.Collections.Hashtable hWhoChanged, System.Collections.Hashtable hWhereChanged, bool bOmitHtmlTags, bool bADCR)
        {
            System.Collections.Generic.List<DictionaryEntry> NewList = new System.Collections.Generic.List<DictionaryEntry>();
            for (IDictionaryEnumerator IDE = hWhoChanged.GetEnumerator(); IDE.MoveNext(); )
            {
                try
                {
                    int index = NewList.FindIndex(
                        delegate(System.Collections.DictionaryEntry de)
                        {
                            return ((string)de.Key).Equals((string)IDE.Key, System.StringComparison.OrdinalIgnoreCase);
                        }
                    );

                    // A name not yet seen (ignoring case) is kept as it is.
                    if (index == -1)
                        NewList.Add((DictionaryEntry)IDE.Current);
                    else
                    {
                        // For a duplicate name the newest time wins, and the stored key is passed
                        // through AD_Utils.GetEllaVanCapitalizedUserName. E.g. "ann" at 10:00 then
                        // "ANN" at 11:00 leaves one entry at 11:00 under the converted key of
                        // whichever spelling was enumerated first.
                        if ((DateTime)(((DictionaryEntry)IDE.Current).Value) > (DateTime)NewList[index].Value)
                        {
                            DictionaryEntry de2 = NewList[index];
                            de2.Key = AD_Utils.GetEllaVanCapitalizedUserName(de2.Key.ToString());
                            de2.Value = ((DictionaryEntry)IDE.Current).Value;
                            NewList[index] = de2;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An entry that fails processing is still listed, unmerged, so no changer is
                    // dropped.
                    System.Diagnostics.Trace.TraceError("Cannot process who changed entry: " + ex.ToString());
                    NewList.Add((DictionaryEntry)IDE.Current);
                }
            }
            // All values must be DateTime for this comparison.
            NewList.Sort(delegate(DictionaryEntry a, DictionaryEntry b) { return ((DateTime)a.Value).CompareTo((DateTime)b.Value); });
            System.Text.StringBuilder sbRes = new System.Text.StringBuilder();
            for (int i = 0; i < NewList.Count; i++)
            {
                DictionaryEntry de = (DictionaryEntry)NewList[i];
                sbRes.Append(de.Key.ToString());
                // Times and locations are added only in bADCR mode and only when more than one
                // changer remains. The else belongs to the ContainsKey test, so a changer with no
                // where entry gets just its local time.
                if (bADCR)
                    if (NewList.Count > 1)
                        if (hWhereChanged.ContainsKey(de.Key.ToString()))
                            sbRes.AppendFormat(" (at {0} in {1})", ((System.DateTime)de.Value).ToLocalTime().ToString(), CommonMethods.GetWhere((System.Collections.Generic.List<string>)hWhereChanged[de.Key.ToString()]));
                        else
                            sbRes.AppendFormat(" (at {0})", ((System.DateTime)de.Value).ToLocalTime().ToString());

                // The separator follows the mode: ", " for plain text, otherwise a comma and a
                // line break.
                if (i < NewList.Count - 1)
                    sbRes.Append(bOmitHtmlTags ? ", " : "," + System.Environment.NewLine);
            }
            // Plain-text mode also runs the result through RemoveHTMLTags.
            if (!bOmitHtmlTags)
                return sbRes.ToString();
            else
                return RemoveHTMLTags(sbRes.ToString());
        }

        /// <summary>
        /// Names only: passes an empty where table and bADCR false, so no times or locations are
        /// added.
        /// </summary>
        public static string GetWhoChangedString(System.Collections.Hashtable hWhoChanged, bool bOmitHtmlTags)
        {
            System.Collections.Hashtable hWhereChanged = new Hashtable();
            return ADChanges.GetWhoChangedString(hWhoChanged, hWhereChanged, bOmitHtmlTags, false);
        }

        /// <summary>
        /// Turns &lt;br&gt; into line breaks and decodes four entities. &amp;amp; is decoded last,
        /// so "&amp;amp;lt;" becomes "&amp;lt;" rather than "&lt;".
        /// </summary>
        private static string RemoveHTMLTags(string str)
        {
            string sRes = str;
            if (String.IsNullOrEmpty(str))
                return System.String.Empty;
            sRes = sRes.Replace("<br>", System.Environment.NewLine);
            sRes = sRes.Replace("&lt;", "<");
            sRes = sRes.Replace("&gt;", ">");
            sRes = sRes.Replace("&quot;", "\"");
            sRes = sRes.Replace("&amp;", "&");
            return sRes;
        }

        /// <summary>
        /// The copy gets default paging and elements made by the ADChangeElem copy constructor, so
        /// details are shared. It starts with an empty deleted_objects table and zero counters
        /// until Refresh is called.
        /// </summary>
        public ADChanges CloneChanges()
        {
            ADChanges c = new ADChanges();
            c.changes.AddRange(CloneElements());
            return c;
        }

        /// <summary>
        /// Returns copy-constructed elements, or an empty list when changes is null.
        /// </summary>
        public ArrayList CloneElements()
        {
            ArrayList arr = new ArrayList();
            if (this != null)
            {
                if (this.changes != null)
                {
                    foreach (ADChangeElem c in this.changes)
                    {
                        ADChangeElem c1 = new ADChangeElem(c);
                        arr.Add(c1);
                    }
                }
            }
            return arr;
        }

    }

}
