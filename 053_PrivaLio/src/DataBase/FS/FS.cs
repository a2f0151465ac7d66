/*
 * Data carriers for file-system change records. FSChangeElem describes one changed object, keeping
 * its detail entries in arrDetails and its changers in hWhoChanged, keyed by name with an optional
 * DateTime value. FSChanges gathers elements in a list with added, removed and modified counters,
 * and FSObjects pairs a change list with an access list. FSChangeElem can also copy itself, dump
 * its fields as text, render its changers as one string and strip a quoted server prefix from a
 * path.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace PrivaLio.DataBase.FS
{
  [Serializable]
  public class FSChangeDetails
  {
    public string strPropName;
    public string strOldVal_Full;
    public string strOldVal;
    public bool bOldEmpty;
    public string strNewVal;
    public bool bNewEmpty;
    public bool bMulti;
    public string WhenChanged;
    public DateTime when;
    public bool bDeleted;
    public string who = string.Empty;

    public FSChangeDetails()
    {
      this.when = DateTime.MinValue;
      this.bDeleted = false;
      this.bOldEmpty = false;
      this.bNewEmpty = false;
    }
  }

  [Serializable]
  public class FSChangeElem
  {
    public ChangeType ctChangeType;
    public EventType ctEventType = EventType.etSuccess;
    public string strObjectType;
    public string strObjectPath;
    public string strObjectPath_Local;
    public string strObjectGuid;
    public ArrayList arrDetails;
    public string SecurityDescriptor;
    public string DateCreated;
    public string WhenChanged;
    public DateTime when;
    /// <summary>
    /// Keys are changer names. Values are used as change times only when they are DateTime; any
    /// other value is ignored when formatting.
    /// </summary>
    public Hashtable hWhoChanged;

    public long ww_timespamp;



    public FSChangeElem()
    {
      this.arrDetails = new ArrayList();
      this.when = DateTime.MinValue;
      this.hWhoChanged = new Hashtable();
    }

    /// <summary>
    /// The detail list and changer table are new containers holding the same item references.
    /// Adding or removing on the copy leaves the source alone, but edits to a shared detail object
    /// show in both. ctEventType and DateCreated are not copied, so they keep their defaults
    /// (etSuccess and null).
    /// </summary>
    public FSChangeElem(FSChangeElem fsce)
    {
      this.ctChangeType = fsce.ctChangeType;
      this.strObjectType = fsce.strObjectType;
      this.strObjectPath = fsce.strObjectPath;
      this.strObjectPath_Local = fsce.strObjectPath_Local;
      this.strObjectGuid = fsce.strObjectGuid;
      this.SecurityDescriptor = fsce.SecurityDescriptor;
      this.arrDetails = new ArrayList();
      foreach (object obj in fsce.arrDetails)
        this.arrDetails.Add(obj);
      this.WhenChanged = fsce.WhenChanged;
      this.when = fsce.when;
      ww_timespamp = fsce.ww_timespamp;
      this.hWhoChanged = new Hashtable();
      foreach (DictionaryEntry hWho in fsce.hWhoChanged)
        this.hWhoChanged[hWho.Key] = hWho.Value;
    }

    public override string  ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Any exception raised while building the lines is caught and its message appended after
        // the lines already written, so the dump still returns text.
        try
        {
            sb.AppendLine("ChangeType: " + this.ctChangeType.ToString());
            sb.AppendLine("EventType: " + this.ctEventType.ToString());
            sb.AppendLine("DateCreated: " + this.DateCreated);
            sb.AppendLine("WhoChanged: " + this.GetWhoChangedString(true));
            sb.AppendLine("SecurityDescriptor: " + this.SecurityDescriptor);
            sb.AppendLine("ObjectGuid: " + this.strObjectGuid);
            sb.AppendLine("ObjectPath: " + this.strObjectPath);
            sb.AppendLine("ObjectPath_Local: " + this.strObjectPath_Local);
            sb.AppendLine("ObjectType: " + this.strObjectType);
            sb.AppendLine("When: " + this.when.ToString());
            sb.AppendLine("WhenChanged: " + this.WhenChanged);
            sb.AppendLine("ww_timespamp: " + ww_timespamp.ToString());
        }
        catch (Exception ex)
        {
            sb.AppendLine(ex.Message);
        }
        return sb.ToString();
    }


    /// <summary>
    /// Names come in Hashtable enumeration order. One entry returns just the name, and no entries
    /// return an empty string.
    /// </summary>
    public string GetWhoChangedString(bool bOmitHtmlTags)
    {
      string sResult;

      // Times are added only when there are several changers; for example, two entries each become
      // "name - local time)".
      bool bHoldTime = false;
      if (this.hWhoChanged.Count > 1)
        bHoldTime = true;


      sResult = String.Empty;
      foreach (DictionaryEntry hWho in this.hWhoChanged)
      {
        string sWho; 
        sWho = hWho.Key.ToString();

        if (bHoldTime)
        {
          if (hWho.Value != null && hWho.Value.GetType() == typeof(System.DateTime))
            sWho = sWho + " - " + ((System.DateTime)hWho.Value).ToLocalTime().ToString() + ")";
        }

        if (string.IsNullOrEmpty(sResult))
          sResult = sWho;
        else
        {
          // True joins names with " and " for plain text such as ToString; false joins them with
          // an HTML line break.
          if (bOmitHtmlTags)
            sResult = sResult + " and " + sWho;
          else
            sResult = sResult + "<br />" + sWho;
        }
      }
      return sResult;
    }

    public string GetPathWithoutServerName(string fullPath, string serverName)
    {
      // Returns fullPath unchanged unless both arguments are non-empty and fullPath starts with a
      // less-than sign, a double quote and serverName, ignoring case. In that case
      // serverName.Length + 2 characters are dropped, so serverName SRV and fullPath <"SRV\share
      // give \share.
      if (!string.IsNullOrEmpty(serverName))
        if (!string.IsNullOrEmpty(fullPath))
          if (fullPath.StartsWith("<\"" + serverName, StringComparison.OrdinalIgnoreCase))
            return (fullPath.Substring(serverName.Length + 2));
      return (fullPath);
    }
  }

  public class FSChanges
  {
    public ArrayList changes;
    public long added;
    public long removed;
    public long modified;
    public long failtureAdded;
    public long failtureRemoved;
    public long failtureModified;
    public string strServerName;

    public FSChanges()
    {
      this.changes = new ArrayList();
    }
  }

  [Serializable()]
  public class FSObjects
  {
    public List<FSChangeElem> fso_changes = new List<FSChangeElem>();
    public List<FSAccessElem> fso_access = new List<FSAccessElem>();

    public FSObjects() 
    {
    }

    /// <summary>
    /// Stores the given lists themselves, not copies; passing null leaves the field null rather
    /// than the empty default.
    /// </summary>
    public FSObjects(List<FSChangeElem> m_list,  List<FSAccessElem> m_list_access)
    {
      fso_changes = m_list;
      fso_access = m_list_access;
    }



  }
}
