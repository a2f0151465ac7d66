/*
 * Data carriers for GP change records, nested three deep: a GPChangeElem holds GPChangeContainer
 * entries, and each container holds GPChangeDetails with old and new value lists. GPChangeElem
 * also records who changed it (name to optional DateTime) and where (name to a list of strings),
 * and formats both as text. GPChanges collects elements with added, removed and modified counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace PrivaLio.DataBase.GP
{
  [Serializable]
  public class GPChangeContainer
  {
    public ChangeType ctChangeType;
    public string Path;
    public List<string> Headers;
    public List<GPChangeDetails> arrGPChangeDetails;

    public GPChangeContainer()
    {
      arrGPChangeDetails = new List<GPChangeDetails>();
      Headers = new List<string>();
    }
  }


  [Serializable]
  public class GPChangeDetails
  {
    public ChangeType ctChangeType;
    public string strName;
    public List<string> Value;
    public List<string> OldValue;

    public GPChangeDetails()
    {
      Value = new List<string>();
      OldValue = new List<string>();
    }
  }

  [Serializable]
  public class GPChangeElem
  {
    public ChangeType ctChangeType;
    public string strGPODisplayName;
    public string strGPOGuid;
    public List<GPChangeContainer> arrGPChangeContainer;
    public Hashtable hWhoChanged;
    public Hashtable hWhereChanged;
    public DateTime WhenChanged;

    public GPChangeElem()
    {
      arrGPChangeContainer = new List<GPChangeContainer>();
      hWhoChanged = new Hashtable();
      WhenChanged = DateTime.MinValue;
      hWhereChanged = new Hashtable();
    }

    /// <summary>
    /// Returns null both when CommonMethods.GetWhere yields the literal "{unspecified}" and when it
    /// throws, so callers need test only for null.
    /// </summary>
    public string GetWhere()
    {
      string _result;
      try
      {
        string res = CommonMethods.GetWhere(hWhereChanged);
        if (res == "{unspecified}")
          _result = null;
        else
          _result = res;
      }
      catch
      {
        _result = null;
      }

      return _result;
    }

    /// <summary>
    /// Formats changers without location and joins them with a pipe character; two changers give "a
    /// - time)|b - time)".
    /// </summary>
    public string GetWhoChangedStringForSRS()
    {
      string sResult;
      string sWho;
      bool bHoldTime = false;
      if (this.hWhoChanged.Count > 1)
        bHoldTime = true;

      sResult = String.Empty;
      foreach (DictionaryEntry hWho in this.hWhoChanged)
      {
        sWho = hWho.Key.ToString();

        if (bHoldTime)
        {
          if (hWho.Value != null && hWho.Value.GetType() == typeof(System.DateTime))
            sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + ")";
        }

        if (string.IsNullOrEmpty(sResult))
          sResult = sWho;
        else
          sResult = sResult + "|" + sWho;
      }
      return sResult;
    }

    /// <summary>
    /// With several changers and bWhereChanged true, each changer found as a key in hWhereChanged
    /// gets its time plus a workstation suffix built by CommonMethods.GetWhere from that entry. The
    /// entry must be a List&lt;string&gt;, or the cast throws uncaught here. Entries are joined by
    /// an HTML line break.
    /// </summary>
    public string GetWhoChangedString(bool bWhereChanged)
    {
      string sResult;
      string sWho;
      bool bHoldTime = false;
      if (this.hWhoChanged.Count > 1)
        bHoldTime = true;

      sResult = String.Empty;
      foreach (DictionaryEntry hWho in this.hWhoChanged)
      {
        sWho = hWho.Key.ToString();

        if (bHoldTime)
        {
          if (hWho.Value != null && hWho.Value.GetType() == typeof(System.DateTime))
          {
            if (bWhereChanged)
            {
              if (this.hWhereChanged.ContainsKey(sWho))
                sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + " (from Workstation: " + CommonMethods.GetWhere(((System.Collections.Generic.List<string>)this.hWhereChanged[sWho])) + ")";
              else
                sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + ")";
            }
            else
              sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + ")";
          }
        }

        if (string.IsNullOrEmpty(sResult))
          sResult = sWho;
        else
          sResult = sResult + "<br />" + sWho;
      }
      return sResult;
    }

    /// <summary>
    /// Passes false, so location text is left out.
    /// </summary>
    public string GetWhoChangedString()
    {
      return GetWhoChangedString(false);
    }

  }

  [Serializable]
  public class GPChanges
  {
    public List<GPChangeElem> changes;
    public long added;
    public long removed;
    public long modified;

    public GPChanges()
    {
      this.changes = new List<GPChangeElem>();
    }
  }
}
