/*
 * Parses raw text lines into objects that hold an id, a path, a type and a table of named property
 * values, then compares two such objects to build a change record. The constructor pulls out only
 * the id and notes failed objects in a set shared by all instances; FillFields must run before
 * Properties or CompareTo, since it builds the property table and clears the raw text. CompareTo
 * passes both property tables to a recursive walk that adds modified, deleted and added details to
 * one lazily created change element. It then removes details the handler declines to report and
 * returns null when nothing is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaLio;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;

namespace Ellavan.Vma.Common
{
    internal static class CRVMChangeElemExtention
    {
        /// <summary>
        /// Returns the text after the last backslash of strObjectGuid, so "a\b\c" gives "c" and a
        /// value with no backslash is returned whole.
        /// </summary>
        public static string GetId(this CRVMChangeElem i) => i.strObjectGuid.Split('\\').Last();

        public static string GetParent(this CRVMChangeElem i)
        {
            // "a\b\c" gives "b"; a single segment such as "c" has no parent and yields an empty
            // string.
            var ar = i.strObjectGuid.Split('\\');
            return ar.Length > 1 ? ar[ar.Length - 2] : string.Empty;
        }
    }

    [Serializable]
    [DebuggerDisplay("{m_strObjectType} : {m_guid} - {m_strObjectPath}")]
    public partial class CRVMObject
    {
        private enum PropertyChange
        {
            Modified = 0,
            Added = 1,
            Deleted = 2
        }

        /// <summary>
        /// Static and shared by every instance; ids are added by the constructor and nothing here
        /// removes them, so a failed mark lasts as long as the type is loaded.
        /// </summary>
        private static HashSet<string> _failedObjectIds = new HashSet<string>();
        /// <summary>
        /// Captures the text after "\had_object_class=" (any letter case) up to the next backslash
        /// or tilde; FillFields uses it when the type segment contains a tilde.
        /// </summary>
        private static Regex regexType = new Regex(Regex.Escape("\\had_object_class=") + @"([^\\\~]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public string m_str;
        public Hashtable m_arrProps;
        public string m_guid;
        public string m_strObjectType;
        public string m_strObjectPath;
        public string m_WhenChanged;

        public bool IsFailedObject => _failedObjectIds.Contains(this.m_guid);
        public string Id => this.m_guid;
        public string Type => this.m_strObjectType;
        public string Path => this.m_strObjectPath;
        /// <summary>
        /// m_arrProps is null until FillFields has run, so reading this earlier throws.
        /// </summary>
        public IEnumerable<CRVMProp> Properties => this.m_arrProps.Values.Cast<CRVMProp>();
        public string GetWhenChanged() => this.m_WhenChanged;

        public CRVMObject(string str)
        {
            bool bRemovedPrefix = false;
            // A leading tilde marks the line as a failed object; all leading tildes are stripped
            // before parsing and their presence is remembered.
            m_str = str.TrimStart('~');
            if (m_str.Length != str.Length)
                bRemovedPrefix = true;

            // The id is everything before the first path marker, trimmed; with no marker the whole
            // trimmed text is the id.
            int i = m_str.IndexOf(CRVMConstants.DELIMETER + Contract.QAM.PathDelimiter);
            if (i == -1)
            {
                m_guid = m_str.Trim();
            }
            else
            {
                i++; //increment to move past current delim
                m_guid = m_str.Remove(m_str.IndexOf(CRVMConstants.DELIMETER + Contract.QAM.PathDelimiter)).Trim();
            }

            //track failed objects id, if - failed
            if (bRemovedPrefix)
                _failedObjectIds.Add(m_guid);
            else
            {
                // The first run of word characters joined by two or more hyphens is looked up
                // among failed ids, so an object whose id contains a failed object's id is marked
                // failed as well; this only works if the failed object was constructed first.
                var match = regexGuid.Match(m_guid);
                if (match.Success && _failedObjectIds.Contains(match.Value.TrimEnd('\\')))
                    _failedObjectIds.Add(m_guid);
            }

        }
        /// <summary>
        /// Matches text such as "ab-cd-ef"; "ab-cd" does not match because at least two hyphens are
        /// needed.
        /// </summary>
        private static Regex regexGuid = new Regex($@"\w+-(\w+-)+\w+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Parses with no name list and no omission cache, filtering only by the optional
        /// predicate.
        /// </summary>
        public void FillFields(Func<string, bool> acceptProperty = null)
        {
            FillFields(null, null, acceptProperty);
        }
        /// <param name="propList">Hashtable containing prop names and if we want to check values. (not supported by sp yet)</param>
        // visit to fill in the fields... also to avoid strings copy operations
        public void FillFields(Hashtable propList, Hashtable cashomitedProps, Func<string, bool> acceptProperty = null)
        {

            // A fresh case-insensitive table, so names differing only in case share one slot and a
            // later pair overwrites an earlier one.
            m_arrProps = new Hashtable(StringComparer.OrdinalIgnoreCase);

            m_strObjectType = null;
            m_strObjectPath = null;
            // Layout after the id is path, then type, then property pairs, each separated by the
            // same marker; an early return leaves the type null, not NO_TYPE, and keeps m_str.
            int i = m_str.IndexOf(CRVMConstants.DELIMETER + Contract.QAM.PathDelimiter);
            if (i == -1)
                return;

            // Advances one character past the start of the first marker, so the path text begins
            // right after that character.
            i++; //increment to move past the delimiter
                 //parse object DN without GUID (not in UI, though in the csv file)
            int k = m_str.IndexOf(CRVMConstants.DELIMETER + Contract.QAM.PathDelimiter, i);
            if (k == -1)
            {
                this.m_strObjectPath = m_str.Substring(i).Trim();
                return;
            }
            else
            {
                k++;
                // Since k was already advanced, the length k - i - 1 ends the path just before the
                // second marker.
                this.m_strObjectPath = m_str.Substring(i, k - i - 1).Trim();
            }

            int j = m_str.IndexOf(CRVMConstants.DELIMETER + Contract.QAM.PathDelimiter, k);
            if (j == -1)
                j = m_str.Length;
            this.m_strObjectType = m_str.Substring(k, j - k).Trim();
            // A tilde in the type segment means the type is read from the had_object_class field
            // of the whole text, and k is not moved, so property parsing starts at the type
            // segment itself.
            if (m_strObjectType.IndexOf('~') != -1)
                this.m_strObjectType = regexType.Match(m_str).Groups[1].Value.Trim();
            else
                k = j + 1;

            // Nothing follows the type, so there are no properties and the type keeps whatever was
            // parsed.
            if (k >= m_str.Length)
                return;

            CRVMProp objProp;
            //NOTE: HASH TABLE IS CASE INSENSITIVE
            string[] arrNvs = m_str.Substring(k).Split(CRVMConstants.DELIMETER.ToCharArray());
            foreach (string nv in arrNvs)
            {
                if (nv.Length > 0)
                {
                    // Pairs that do not split into exactly two parts, such as a value containing
                    // the pair separator, are dropped silently.
                    string[] arrNv = nv.Split(Contract.QAM.NameValuePairDelimiter.ToCharArray());
                    if (arrNv.Length == 2)
                    {
                        string propName = arrNv[0].Trim();
                        string propValue = arrNv[1].Trim(); //propValue can be an emtry string

                        // Names already known to be irrelevant skip matching; this check also
                        // keeps the Add below from meeting a duplicate key.
                        if (cashomitedProps != null && cashomitedProps.ContainsKey(propName))
                            continue; //no need to match, we know that it's not relevant

                        //if this prop is not in the list, no need to build objects 
                        bool bRelevant = true;
                        if (propList != null)
                        {
                            // Every key in propList must match the name; the first key that fails
                            // makes it irrelevant.
                            foreach (string ope in propList.Keys)
                            {
                                if (!CRVMObjectHandler.IsMatch(propName, ope, false))
                                {
                                    bRelevant = false;
                                    break;
                                }
                            }
                        }
                        if (bRelevant && acceptProperty != null)
                            bRelevant = acceptProperty.Invoke(propName);

                        if (!bRelevant)
                        {
                            // Caches the rejection so later objects parsed with the same cache
                            // skip this name quickly.
                            if (cashomitedProps != null)
                                cashomitedProps.Add(propName, null);
                            continue;
                        }

                        objProp = new CRVMProp(propName, propValue);
                        m_arrProps[objProp.m_name] = objProp;
                    }
                }
            }

            //if type is empty, set type to __NOTYPE__
            if (String.IsNullOrEmpty(m_strObjectType))
                m_strObjectType = CRVMConstants.NO_TYPE;

            // Clearing the raw text makes a second call find no marker and return with an empty
            // table and null type and path.
            m_str = string.Empty;

        }

        public CRVMChangeElem CompareTo(CRVMObject crvm2, CRVMObjectHandler objectHandler)
        {
            int skipped = 0;
            return CompareTo(crvm2, objectHandler, ref skipped);
        }

        /// <summary>
        /// Returns null both when nothing differs and when every difference is filtered out; only
        /// the second case increments skipped.
        /// </summary>
        public CRVMChangeElem CompareTo(CRVMObject crvm2, CRVMObjectHandler objectHandler, ref int skipped)
        {
            CRVMChangeElem ceRet = null;

            // The callback creates the change element on the first difference and hands the same
            // one back afterwards, taking path, time and id from crvm2 and type from this object.
            CompareTo2(m_arrProps, crvm2.m_arrProps, ech =>
            {
                if (ceRet == null)
                    ceRet = new CRVMChangeElem();

                // Set to modify whatever the PropertyChange argument is, because additions and
                // deletions of single properties still modify the object.
                ceRet.ctChangeType = ChangeType.ctModify;
                ceRet.strObjectPath = crvm2.m_strObjectPath;
                ceRet.strObjectType = this.m_strObjectType;
                ceRet.WhenChanged = crvm2.GetWhenChanged();
                ceRet.strObjectGuid = crvm2.m_guid;

                return ceRet;
            });

            if (ceRet != null)
            {
                //check if properties have to be filterd out
                CompareRemoveUnneeded(ceRet, objectHandler);
                //if after filtring it's empty, no need to proceed
                if (ceRet.arrDetails.Count > 0)
                    return ceRet;
                skipped++;
            }

            return null;
        }

        /// <summary>
        /// Either table may be null: a null left reports every uncounted right entry as added, a
        /// null right reports every left entry as deleted, and nested tables recurse with the same
        /// rules.
        /// </summary>
        private static void CompareTo2(Hashtable left, Hashtable right, Func<PropertyChange, CRVMChangeElem> create)
        {
            if (null != left)
            {
                foreach (DictionaryEntry deLeft in left)
                {
                    // The lookup uses right's comparer, which is case-insensitive for tables built
                    // by FillFields.
                    if (null != right && right.ContainsKey(deLeft.Key))
                    {
                        var oRight = right[deLeft.Key];
                        if (deLeft.Value is Hashtable)
                        {
                            CompareTo2(deLeft.Value as Hashtable, oRight as Hashtable, create);
                        }
                        else
                        {
                            CRVMProp propLeft = (CRVMProp)deLeft.Value;
                            CRVMProp propRight = (CRVMProp)oRight;

                            string sLeft, sRight;
                            bool bMulti;
                            if (!propLeft.IsValueEqualTo(propRight, out sLeft, out sRight, out bMulti))
                            {
                                var ceTemp = create(PropertyChange.Modified);
                                CRVMChangeDetails ccd = new CRVMChangeDetails();
                                ccd.strPropName = propLeft.m_name;
                                ccd.strOldVal = sLeft;
                                ccd.strNewVal = sRight;
                                ccd.bMulti = bMulti;
                                ccd.WhenChanged = ceTemp.WhenChanged;
                                ceTemp.arrDetails.Add(ccd);
                            }

                            // Marks the right property as seen so the second loop does not report
                            // it as added; the flag stays on the right object after this call.
                            propRight.bCounted = true;
                        }
                        continue;
                    }

                    if (deLeft.Value is Hashtable)
                    {
                        CompareTo2((Hashtable)deLeft.Value, null, create);
                    }
                    else
                    {
                        // A name found only on the left becomes a deletion with a null new value
                        // flagged empty.
                        CRVMProp prop = (CRVMProp)deLeft.Value;
                        CRVMChangeElem ceDel = create(PropertyChange.Deleted);
                        CRVMChangeDetails ccd = new CRVMChangeDetails();
                        ccd.strPropName = prop.m_name;
                        ccd.strOldVal = prop.m_value;
                        ccd.strNewVal = null;
                        ccd.bNewEmpty = true;
                        ccd.WhenChanged = ceDel.WhenChanged;
                        ceDel.arrDetails.Add(ccd);
                    }
                }
            }

            if (null != right)
            {
                foreach (DictionaryEntry deRight in right)
                {
                    if (deRight.Value is Hashtable)
                    {
                        CompareTo2(null, (Hashtable)deRight.Value, create);
                    }
                    else
                    {
                        CRVMProp prop = (CRVMProp)deRight.Value;
                        // Right properties not matched by name on the left become additions with a
                        // null old value flagged empty.
                        if (!prop.bCounted)
                        {
                            CRVMChangeElem ceAdd = create(PropertyChange.Added);
                            CRVMChangeDetails ccd = new CRVMChangeDetails();
                            ccd.strPropName = prop.m_name;
                            ccd.strOldVal = null;
                            ccd.bOldEmpty = true;
                            ccd.strNewVal = prop.m_value;
                            ccd.WhenChanged = ceAdd.WhenChanged;
                            ceAdd.arrDetails.Add(ccd);
                        }
                    }
                }
            }
        }
        private static void CompareRemoveUnneeded(CRVMChangeElem crvmChange, CRVMObjectHandler objectHandler)
        {
            // Walks backwards so RemoveAt does not shift details that are still to be checked.
            for (int i = crvmChange.arrDetails.Count-1; i>=0; i--)
            {
                CRVMChangeDetails ccd = (CRVMChangeDetails)crvmChange.arrDetails[i];
                var forProperty = crvmChange.strObjectType + "." + ccd.strPropName;
                
                // Properties are checked as "Type.Name", for example "user.mail", and each removed
                // detail is still passed to checkDetail2Keep.
                if (!objectHandler.ReportProperty(forProperty, false))
                {
                    crvmChange.arrDetails.RemoveAt(i);
                    objectHandler.checkDetail2Keep(crvmChange, ccd, forProperty, true);
                }
            }
        }

    }

}
