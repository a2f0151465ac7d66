/*
 * Data carriers for SC change records, plus a parser for audit strings. SCChangeElem holds one
 * changed object with its details, a changer table (name to DateTime) and a SID-to-name table.
 * PrepareWhoChanged prunes the changer table against the SID table, and GetWhoChangedString
 * formats it with names normalised through GetUnDuplicatePerson and CapitalizeName. WMIAuditParser
 * splits an audit string on construction into an audit type and link target, or into one who
 * entry, and can later store per-change-type keys that GetKeyByChangeType reads back.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Collections.Generic;

namespace PrivaLio.DataBase.SC
{
  [Serializable]
  public class SCChangeDetails
  {
    public string strPropName;
    public string strOldVal;
    public bool bOldEmpty;
    public string strNewVal;
    public bool bNewEmpty;
    public bool bMulti;
    public string WhenChanged;
    public DateTime when;
    public bool bDeleted;
    public int PropValueType;
    public string who = string.Empty;

    public SCChangeDetails()
    {
      this.when = DateTime.MinValue;
      this.bDeleted = false;
      this.bOldEmpty = false;
      this.bNewEmpty = false;
    }
  }

  [Serializable]
  public class SCChangeElem
  {
    public ChangeType ctChangeType;
    public string strObjectType;
    public string strObjectPath;
    public string strObjectPath_Local;
    public ArrayList arrDetails;
    public string SecurityDescriptor;
    public string auditWho;
    public string WhenChanged;
    public DateTime when;
    public Hashtable hWhoChanged;
    public Hashtable hWhoSidName;
    public long ww_timespamp;

    public WMIAuditParser Audit;
    public WMISCMValueType MultuValue;

    public SCChangeElem()
    {
      this.arrDetails = new ArrayList();
      this.when = DateTime.MinValue;
      this.hWhoChanged = new Hashtable();
      this.hWhoSidName = new Hashtable();
    }

    /// <summary>
    /// Creates a new detail list and new tables that hold the same item references as the source.
    /// Audit and MultuValue are not copied and stay at their defaults.
    /// </summary>
    public SCChangeElem(SCChangeElem fsce)
    {
      this.ctChangeType = fsce.ctChangeType;
      this.strObjectType = fsce.strObjectType;
      this.strObjectPath = fsce.strObjectPath;
      this.strObjectPath_Local = fsce.strObjectPath_Local;
      this.SecurityDescriptor = fsce.SecurityDescriptor;
      this.auditWho = fsce.auditWho;
      this.arrDetails = new ArrayList();
      foreach (object obj in fsce.arrDetails)
        this.arrDetails.Add(obj);
      this.WhenChanged = fsce.WhenChanged;
      this.when = fsce.when;
      ww_timespamp = fsce.ww_timespamp;
      this.hWhoChanged = new Hashtable();
      foreach (DictionaryEntry hWho in fsce.hWhoChanged)
        this.hWhoChanged[hWho.Key] = hWho.Value;

      this.hWhoSidName = new Hashtable();
      foreach (DictionaryEntry hWho in fsce.hWhoSidName)
        this.hWhoSidName[hWho.Key] = hWho.Value;
    }

    /// <summary>
    /// With several changers, each value is cast to DateTime unchecked. A non-DateTime value
    /// throws; the exception is traced and the names joined so far are returned. Names are joined
    /// by " and ".
    /// </summary>
    public string GetWhoChangedString()
    {
      string sResult, sWho;

      bool bHoldTime = false;
      if (this.hWhoChanged.Count > 1)
        bHoldTime = true;


      sResult = String.Empty;
      try
      {
        foreach (DictionaryEntry hWho in this.hWhoChanged)
        {
          sWho = hWho.Key.ToString();

          // When keys are strings, the name matches at least itself, so it is always replaced by
          // the capitalised form of the first case-insensitive matching key.
          GetUnDuplicatePerson(this.hWhoChanged, ref sWho);

          if (bHoldTime)
            sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + ")";

          if (string.IsNullOrEmpty(sResult))
            sResult = sWho;
          else
            sResult = sResult + " and " + sWho;
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceInformation(ex.ToString());
      }
      return sResult;
    }



    /// <summary>
    /// Removes from hwho every changer whose name equals a value in hSidName, but only when hwho
    /// has more than one entry and hSidName is not empty. This can leave hwho with one entry or
    /// none.
    /// </summary>
    public void PrepareWhoChanged(Hashtable hwho, Hashtable hSidName)
    {
      try
      {
        // The & operator evaluates both counts, so a null table throws; the exception is only
        // traced.
        if (hwho.Count > 1 & hSidName.Count > 0)
        {
          int i = hwho.Count - 1;
          while (i > -1)
          {
            // Enumerating a copy lets entries be removed from hwho during the pass. The pass
            // repeats once per entry counted before removal, and later passes find nothing new.
            foreach (DictionaryEntry hWho in new Hashtable(hwho))
            {
              DictionaryEntry te = hWho;

              string who = te.Key.ToString();

              foreach (DictionaryEntry hSid in hSidName)
              {
                string name = hSid.Value.ToString();
                string sid = hSid.Key.ToString();

                if (who.Equals(name))
                  hwho.Remove(who);
              }
            }
            i--;
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceInformation(ex.ToString());
      }
    }



    /// <summary>
    /// Only the first case-insensitive match is used; with no match, searchPerson is left as
    /// passed.
    /// </summary>
    public static void GetUnDuplicatePerson(Hashtable whowhenHash, ref string searchPerson)
    {
      foreach (string whowhen in whowhenHash.Keys)
        if (searchPerson.Equals(whowhen, StringComparison.OrdinalIgnoreCase))
        {
          searchPerson = CapitalizeName(whowhen);
          return;
        }
    }

    /// <summary>
    /// Upper-cases a domain prefix and puts the account part in title case. For example, dom\aBC
    /// becomes DOM\Abc, aBC becomes Abc, and a one-character name is simply upper-cased.
    /// </summary>
    private static string CapitalizeName(string name)
    {
      string result;
      string domain;
      result = string.Empty;
      domain = string.Empty;
      string[] parts = null;
      if (name.Length <= 1)
      {
        result = name.ToUpper();
      }
      else if (name.Contains("\\"))
      {
        parts = name.Split("\\".ToCharArray());
        if (parts.Length == 2)
        {
          domain = parts[0];
          result = parts[1];
        }
        domain = domain.ToUpper();
        result =
            string.Concat(result[0].ToString().ToUpper(), result.Substring(1).ToLower());
        result = string.Concat(domain, "\\", result);
      }
      else
      {
        result =
            string.Concat(name[0].ToString().ToUpper(), name.Substring(1).ToLower());
      }
      return result;
    }

    /// <summary>
    /// If serverName is non-empty and appears anywhere in fullPath, the first serverName.Length + 2
    /// characters are dropped and the rest is passed to AD_Utils.UnescapeString; if it does not
    /// appear, the result is empty. A null or empty fullPath always yields an empty string, never
    /// null.
    /// </summary>
    public string GetPathWithoutServerName(string fullPath, string serverName)
    {
      if (!string.IsNullOrEmpty(serverName))
        if (!string.IsNullOrEmpty(fullPath))
          if (fullPath.Contains(serverName))
            return (AD_Utils.UnescapeString(fullPath.Substring(serverName.Length + 2)));
          else
            return (string.Empty);
      if (!string.IsNullOrEmpty(fullPath))
        return (fullPath);
      else
        return (string.Empty);
    }
  }

  [Serializable]
  public class SCChanges
  {
    public ArrayList changes;

    public DateTime dt_First_Snapshot = DateTime.MinValue;
    public List<SCChangeElem> auditChnages = new List<SCChangeElem>();

    public long added;
    public long removed;
    public long modified;

    public string strServerName;

    public SCChanges()
    {
      this.changes = new ArrayList();
    }

  }


  [Serializable]
  public class WMIAuditParser
  {
    private Hashtable ChangesKeys = new Hashtable();
    private string m_auditString = string.Empty;
    public Hashtable hAuditWho = new Hashtable();

    public WMIAuditType AuditType;
    public string LinkTo = string.Empty;

    /// <summary>
    /// Parsing runs in the constructor and swallows its errors, leaving fields at their defaults.
    /// </summary>
    public WMIAuditParser(string AuditString)
    {
      m_auditString = AuditString;
      ParseAuditStr();
    }

    private void ParseAuditStr()
    {
      string[] mwi;
      try
      {
        // Without a pipe, the string is read as who;value and stored in hAuditWho; with no
        // semicolon the index throws and nothing is stored. With pipes, the second part selects
        // the type, so x|registry|key gives Registry and then LinkRegistry because the third part
        // is not blank.
        mwi = m_auditString.Split("|".ToCharArray());
        if (mwi.Length == 1)
        {
          string[] whoChanged;
          whoChanged = m_auditString.Split(";".ToCharArray());
          hAuditWho[whoChanged[0]] = whoChanged[1];
          return;
        }

        if (mwi.Length == 0)
          return;

        AuditType = ParseWMIAudit(mwi[1]);

        if (mwi.Length == 3)
        {
          LinkTo = mwi[2];
          if (this.AuditType == WMIAuditType.Registry)
          {
            if (!string.IsNullOrEmpty(LinkTo.Trim()))
              AuditType = WMIAuditType.LinkRegistry;
          }
        }
      }
      catch (Exception ex)
      {
        ex.ToString();
      }
    }

    /// <summary>
    /// Switches to LinkRegistryByChangesType even when KeysString is rejected. Only text with
    /// exactly one colon is stored: " a : b " stores "b" under ct, replacing any earlier key for
    /// that type.
    /// </summary>
    public void SetChangeValue(ChangeType ct, string KeysString)
    {
      this.AuditType = WMIAuditType.LinkRegistryByChangesType;
      string[] keySubChnages = KeysString.Trim().Split(":".ToCharArray());
      if (keySubChnages.Length != 2)
        return;
      if (this.ChangesKeys.ContainsKey(ct))
        this.ChangesKeys[ct] = keySubChnages[1].Trim();
      else
        this.ChangesKeys.Add(ct, keySubChnages[1].Trim());
    }

    /// <summary>
    /// Returns an empty string unless the parser is in LinkRegistryByChangesType mode and a key was
    /// stored for ct.
    /// </summary>
    public string GetKeyByChangeType(ChangeType ct)
    {
      string retstring = string.Empty;
      try
      {
        if (AuditType == WMIAuditType.LinkRegistryByChangesType)
          if (ChangesKeys.ContainsKey(ct))
            retstring = ChangesKeys[ct].ToString();
      }
      catch (Exception)
      {
      }
      return (retstring);
    }

    /// <summary>
    /// Upper-casing makes the comparison ignore case, and unrecognised names give None.
    /// </summary>
    private WMIAuditType ParseWMIAudit(string auditName)
    {
      WMIAuditType auditType;
      auditType = WMIAuditType.None;
      string upper = auditName.ToUpper();
      if (upper == "FOLDER")
      {
        auditType = WMIAuditType.LUG;
      }
      else if (upper == "REGISTRY")
      {
        auditType = WMIAuditType.Registry;
      }
      else if (upper == "MSIINSTALLER")
      {
        auditType = WMIAuditType.MSIInstaller;
      }
      else if (upper == "PLUGPLAY")
      {
        auditType = WMIAuditType.PlugPlay;
      }
      else if (upper == "SCHEDULED")
      {
        auditType = WMIAuditType.ScheduledTasks;
      }
      else if (upper == "SERVICE")
      {
        auditType = WMIAuditType.ServiceCM;
      }
      return auditType;
    }
  }
}
