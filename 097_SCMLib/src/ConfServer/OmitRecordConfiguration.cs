/*
 * Holds omit-record settings, namely an on/off flag and a list of items with three optional string
 * fields, all marked with TranslateMember options from the TreeTranslator namespace.
 */
using SCMLib.ConfServer.TreeTranslator;
using System.Collections.Generic;

namespace SCMLib.ConfServer
{
  public class OmitRecordConfiguration
  {
    /// <summary>
    /// Starts true, so the flag stays on until set otherwise.
    /// </summary>
    private bool m_useExclude = true;
    /// <summary>
    /// Flag whether Omit records should be used
    /// </summary>
    [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
    public bool UseExclude
    {
      get { return m_useExclude; }
      set { m_useExclude = value; }
    }

    /// <summary>
    /// Starts empty rather than null, but the setter accepts any list, null included.
    /// </summary>
    private List<OmitRecordItem> m_ExcludeList = new List<OmitRecordItem>();
    /// <summary>
    /// Only this member uses the GuidId collection store mode.
    /// </summary>
    [TranslateMember(CollectionsStMode = TranslateMember.CollectionsStoreMode.GuidId)]
    public List<OmitRecordItem> ExcludeList
    {
      get { return m_ExcludeList; }
      set { m_ExcludeList = value; }
    }
  }

  public class OmitRecordItem
  {
    /// <summary>
    /// All three fields start null, so an unset item has no who, where or what.
    /// </summary>
    private string m_who = null;
    private string m_where = null;
    private string m_what = null;

    [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
    public string Who
    {
      get { return m_who; }
      set { m_who = value; }
    }

    [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
    public string Where
    {
      get { return m_where; }
      set { m_where = value; }
    }

    [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
    public string What
    {
      get { return m_what; }
      set { m_what = value; }
    }
  }

}
