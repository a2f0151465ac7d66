/*
 * Turns a '#'-separated directory snapshot key into a table of named attribute sets, and compares
 * two such snapshots into one modify change. The first construction in the process fills the
 * static IgnoreList of wildcard patterns from a local file. ParseAttributes must run before any
 * method that reads Attributes. BuildChange treats the instance as the old snapshot and its
 * argument as the new one, and filters both through IsIgnored and RemoveMatchingEntries, which
 * share IgnoreList.
 */
using System.Linq;

sealed class DirectoryRecord
  {
    public System.String RawKey = null;
    public System.String Path = null;
    public System.String ObjectType = null;
    public System.String ObjectPath = null;
    public System.String ParentGuid = null;
    public System.String ObjectId = null;
    public System.Collections.Hashtable Attributes = null;
    /// <summary>
    /// Shared by all instances and set after the first load attempt, even when the file is absent,
    /// so later constructions skip the load.
    /// </summary>
    public static bool IsLoaded = false;
    public static System.Collections.Hashtable IgnoreList = null;

    public DirectoryRecord(System.String sRowValue)
    {
      RawKey = sRowValue;
      int index = RawKey.IndexOf('#');
      // Path is the unescaped text before the first '#', or the whole key when there is no '#';
      // for example, "abc#CN=x" unescapes "abc".
      Path = PrivaLio.AD_Utils.UnescapeString(index == -1 ? RawKey : RawKey.Remove(RawKey.IndexOf('#')));

      if (!IsLoaded)
      {
        IgnoreList = new System.Collections.Hashtable();
        System.String strAllowFile = Ellavan.SQLA.Library.Funcs.GetLocalFilePath("*Assets:Dic.Dat");
        if (System.IO.File.Exists(strAllowFile))
        {
          System.Diagnostics.Trace.TraceInformation("Attribute::ctor. Loading allow file {0}", strAllowFile);
          System.IO.StreamReader oStream = new System.IO.StreamReader(strAllowFile, System.Text.Encoding.Default);
          System.String strLine;
          while ((strLine = oStream.ReadLine()) != null)
          {
            strLine = strLine.Trim();
            // Blank lines and lines starting with "--" are treated as comments in the file.
            if (System.String.IsNullOrEmpty(strLine) || strLine.StartsWith("--"))
              continue;
            // Only lines that pass validateLine are stored, so every pattern loaded from the file
            // contains at least two '*'.
            if (validateLine(strLine))
              IgnoreList[strLine] = 1;
          }
          oStream.Close();
        }
        IsLoaded = true;
      }
    }

    public void Reset()
    {
      // Reparses the current key into a fresh table, then empties the key and the table, while
      // ObjectPath, ObjectType, ParentGuid and ObjectId keep the values from that parse.
      ParseAttributes();
      RawKey = System.String.Empty;
      Attributes.Clear();
    }

    /// <summary>
    /// Accepts a line only if its first '*' is past index 0 and a later '*' exists: "user*x*"
    /// passes (4 &lt; 6), "*x*" fails (first at 0), and "a*b" fails (first equals last).
    /// </summary>
    private static bool validateLine(System.String sLine)
    {
      int iFirst = sLine.IndexOf("*", System.StringComparison.Ordinal);
      int iLast = sLine.LastIndexOf("*", System.StringComparison.Ordinal);
      if (iFirst > 0 && iLast > 0)
        return iFirst < iLast;
      return false;
    }

    /// <summary>
    /// Needs ParseAttributes to have run first, because Attributes is null until then; returns the
    /// "old-value" sources, or empty when that attribute is absent.
    /// </summary>
    public System.String GetDisplayName()
    {
      System.String strResult = System.String.Empty;
      if (Attributes.Contains("old-value"))
        strResult = ((SourceSet) Attributes["old-value"]).sources;
      return strResult;
    }

    public System.String GetParentGuid()
    {
      System.String result = ParentGuid;
      // A null ParentGuid is replaced by the empty string and stored, so later calls return the
      // same empty value.
      if (ParentGuid == null)
        result = ParentGuid = System.String.Empty;
      return result;
    }

    /// <summary>
    /// Removes from the attribute's items every value whose "guid:name:value" key matches a
    /// wildcard pattern in IgnoreList, and mutates oAttribute in place.
    /// </summary>
    public static void RemoveMatchingEntries(SourceSet oAttribute, System.String sObjectGUID)
    {
      System.Collections.ArrayList arrAbsent = new System.Collections.ArrayList();
      foreach (System.Collections.DictionaryEntry de in IgnoreList)
      {
        // Entries without '*' are skipped, so plain keys added to the public IgnoreList are never
        // matched here.
        if (!((System.String) de.Key).Contains("*"))
          continue;

        for (System.Collections.Generic.IEnumerator<string> enumerator = oAttribute.items.GetEnumerator(); enumerator.MoveNext();)
        {
          System.String sVal = enumerator.Current;
          try
          {
            // Name and value are each cut at their first '*' and trimmed; for example, guid " user
            // ", name "member", value "CN=a*1" gives "user:member:CN=a".
            System.String attrString = System.String.Format("{0}:", sObjectGUID.Trim());
            if (oAttribute.name.IndexOf("*", System.StringComparison.Ordinal) != -1)
              attrString += System.String.Format("{0}:", oAttribute.name.Remove((oAttribute.name.IndexOf("*", System.StringComparison.Ordinal))).Trim());
            else
              attrString += System.String.Format("{0}:", oAttribute.name.Trim());
            if (sVal.IndexOf("*", System.StringComparison.Ordinal) != -1)
              attrString += sVal.Remove((sVal.IndexOf("*", System.StringComparison.Ordinal))).Trim();
            else
              attrString += sVal.Trim();

            if (!PrivaLio.AD_Utils.IsInWildcards(attrString, ((System.String) de.Key)))
              continue;
            // Matches are collected and removed only after enumeration ends, since changing items
            // while its enumerator runs would break the loop.
            arrAbsent.Add(sVal);
          }
          catch (System.Exception e)
          {
            // A value that throws is logged and left in the attribute.
            System.Diagnostics.Trace.TraceWarning("Attribute::StoreStateFilter. Error: {0}", e);
          }
        }
      }
      if (arrAbsent.Count > 0)
      {
        foreach (System.String sVal in arrAbsent)
          oAttribute.items.Remove(sVal);
      }
    }

    /// <summary>
    /// Returns true when the whole attribute, matched by a pattern built from the object type and
    /// the attribute name, hits any IgnoreList entry. Otherwise it strips matching single values
    /// from oAttr and returns false. Any exception is logged and also yields false.
    /// </summary>
    public static bool IsIgnored(DirectoryRecord oNewAttrs, SourceSet oAttr)
    {
      try
      {
        System.String strPattern = System.String.Format(ResourceStrings2.GetString(-49799350), oNewAttrs.ObjectType, oAttr.name);
        if (!IgnoreList.Cast<System.Collections.DictionaryEntry>().Any(de => PrivaLio.AD_Utils.IsInWildcards(strPattern, de.Key.ToString())))
          RemoveMatchingEntries(oAttr, oNewAttrs.ObjectType);
        else
          return true;
      }
      catch (System.Exception e)
      {
        System.Diagnostics.Trace.TraceWarning("Attribute::IsAllowed error {0}", e);
      }
      return false;
    }

    /// <summary>
    /// Expects "path#objectPath#name~value#name~value…"; for example,
    /// "g#CN=x#cn~bob#objectClass~top;person" gives ObjectPath "CN=x", the attributes cn and
    /// objectClass, and ObjectType "person".
    /// </summary>
    public void ParseAttributes()
    {
      Attributes = new System.Collections.Hashtable();
      ObjectPath = System.String.Empty;

      int iSepPos = RawKey.IndexOf('#');
      if (iSepPos == -1)
        return;
      ++iSepPos;
      int iSepPos1 = RawKey.IndexOf('#', iSepPos);
      if (iSepPos1 == -1)
      {
        ObjectPath = RawKey.Substring(iSepPos);
        return;
      }
      ++iSepPos1;
      // In "g#CN=x#cn~bob", the first '#' at 1 gives iSepPos 2, and the next '#' at 6 gives
      // iSepPos1 7, so the length 7-2-1=4 yields "CN=x" without the '#'.
      ObjectPath = RawKey.Substring(iSepPos, iSepPos1 - iSepPos - 1);
      System.String strClean = RawKey.Substring(iSepPos1);

      System.String[] arrValues = strClean.Split('#');
      foreach (System.String sValue in arrValues)
      {
        if (sValue.Length <= 0)
          continue;

        System.String[] invalue = sValue.Split('~');
        // Segments without exactly one '~' are dropped, so a value that itself contains '~' is
        // lost; a repeated name keeps the later value.
        if (invalue.Length != 2)
          continue;
        
        SourceSet oAttr = new SourceSet(invalue[0], invalue[1]);
        Attributes[oAttr.name] = oAttr;

        if (System.String.Compare(oAttr.name, "objectClass", System.StringComparison.Ordinal) == 0)
        {
          System.String[] strData = invalue[1].Split(';');
          // ObjectType is the last ';'-separated class, so "top;person" gives "person".
          ObjectType = strData[strData.Length - 1];
        }
      }

      // ObjectType, ParentGuid and ObjectId are not cleared at the start, so any of them absent
      // from this key keeps an earlier value.
      if (Attributes.Contains("attributes"))
        ParentGuid = ((SourceSet) Attributes["attributes"]).sources;

      if (Attributes.Contains("dNSHostName"))
        ObjectId = ((SourceSet) Attributes["dNSHostName"]).sources;

      // Falls back to sAMAccountName only when dNSHostName is absent or empty.
      if (System.String.IsNullOrEmpty(ObjectId) && Attributes.Contains("sAMAccountName"))
        ObjectId = ((SourceSet) Attributes["sAMAccountName"]).sources;
    }

    /// <summary>
    /// Both records must already be parsed. The result lists modified, removed and added
    /// attributes, with ignored attributes and values left out.
    /// </summary>
    public Ellavan.SQLA.Library.Common.SQLChange BuildChange(DirectoryRecord oNewAttrs)
    {
      Ellavan.SQLA.Library.Common.SQLChange oChange;
      
      // Identical keys return null at once, without any attribute comparison.
      if (System.String.Compare(RawKey, oNewAttrs.RawKey, System.StringComparison.Ordinal) != 0)
      {
        //Code inside this if block is trying to find modifications in new attribute with respect to old attribute
        //Thereby finding both Added and Updated values
        oChange = new Ellavan.SQLA.Library.Common.SQLChange();
        foreach (SourceSet oAttr in Attributes.Cast<System.Collections.DictionaryEntry>().Select(de => (SourceSet) de.Value).Where(attr => !IsIgnored(oNewAttrs, attr)))
        {
          if (oNewAttrs.Attributes.Contains(oAttr.name))
          {
            SourceSet oNewAttr = (SourceSet) oNewAttrs.Attributes[oAttr.name];

            // Strips ignored values from the new attribute before the comparison, so differences
            // only in those values are not reported.
            RemoveMatchingEntries(oNewAttr, ObjectType);
            //Finding both Added, and Modified detail of objects
            System.String strOldValue = System.String.Empty;
            System.String strNewValue = System.String.Empty;
            bool bMulti;
            if (!oAttr.Compare(oNewAttr, ref strOldValue, ref strNewValue, out bMulti))
            {
              oChange.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctModify;
              oChange.strObjectPath = ObjectPath;
              oChange.strObjectType = ObjectType;
              oChange.strObjectGuid = oNewAttrs.Path;
              oChange.ObjectId = oNewAttrs.ObjectId;
              Ellavan.SQLA.Library.Common.SQLChangeDetail oDetail = new Ellavan.SQLA.Library.Common.SQLChangeDetail();
              oDetail.strPropName = oAttr.name;
              oDetail.strOldVal = strOldValue;
              oDetail.strNewVal = strNewValue;
              oDetail.bMulti = bMulti;
              oChange.arrDetails.Add(oDetail);
            }

            // Marks the new attribute as paired with an old one so the added-attributes loop skips
            // it. The flag stays on oNewAttrs, so a later BuildChange against the same record will
            // not report it as added.
            oNewAttr.IsMultiSource = true;
          }
          else //this block is to handle objects whose attributes are removed (Deleted attributes)
          {
            oChange.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctModify;
            oChange.strObjectPath = ObjectPath;
            oChange.strObjectType = ObjectType;
            oChange.strObjectGuid = oNewAttrs.Path;
            oChange.ObjectId = oNewAttrs.ObjectId;
            Ellavan.SQLA.Library.Common.SQLChangeDetail oDetail = new Ellavan.SQLA.Library.Common.SQLChangeDetail();
            oDetail.strPropName = oAttr.name;
            oDetail.strOldVal = oAttr.sources;
            oDetail.strNewVal = "<none>";
            oDetail.bNewEmpty = true;
            oChange.arrDetails.Add(oDetail);
          }
        }
        // Attributes may be new as they were not existing in old attribute but exist in new attribute
        //in that case add those as Added detail
        foreach (SourceSet oNewAttr in oNewAttrs.Attributes.Cast<System.Collections.DictionaryEntry>().Select(de => (SourceSet)de.Value).Where(newAttr => !IsIgnored(oNewAttrs, newAttr)).Where(newAttr => newAttr.IsMultiSource != true))
        {
          oChange.ctChangeType = Ellavan.SQLA.Library.Common.ChangeType.ctModify;
          oChange.strObjectPath = ObjectPath;
          oChange.strObjectType = ObjectType;
          oChange.strObjectGuid = oNewAttrs.Path;
          Ellavan.SQLA.Library.Common.SQLChangeDetail oDetail = new Ellavan.SQLA.Library.Common.SQLChangeDetail();
          oDetail.strPropName = oNewAttr.name;
          oDetail.strOldVal = "<none>";
          oDetail.bOldEmpty = true;
          oDetail.strNewVal = oNewAttr.sources;
          oChange.arrDetails.Add(oDetail);
        }
        // A change with no details returns null, just as identical keys do.
        if (oChange.arrDetails.Count > 0)
          return oChange;
      }
      return null;
    }
  }
