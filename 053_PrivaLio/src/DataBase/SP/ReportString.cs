/*
 * Describes one reported change to a resource on a server, tagged with a change type and an
 * integer event type. These four values are fixed by the constructor, which also turns a null
 * server or path into an empty string. Later steps add a time, an author, an admin flag, an extra
 * integer and a property list. Equality compares the fixed values plus the time and author. Clone
 * builds a separate object that other code can change without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.UI;
using Microsoft.Win32;
using PrivaLio.CommonData.Common;
using PrivaLio.DataBase.SQLCR;

/** @file */
namespace PrivaLio.DataBase.SP
{
  public class ReportString
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ChangeType chType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string strServer;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string strResourcePath;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _eventType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<ReportProperty> _properties = new List<ReportProperty>();

    /// <summary>
    /// DateTime.MinValue marks an unset time; GetWhen returns an empty string for it instead of
    /// formatting it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DateTime _when = DateTime.MinValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _who;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _admin;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _aux;

    public ReportString(ChangeType type, string server, string resourcePath, int eventType)
    {
      this.chType = type;
      this.strServer = (server ?? string.Empty);
      this.strResourcePath = (resourcePath ?? string.Empty);
      this._eventType = eventType;
    }

    public int EventType
    {
      get
      {
        return this._eventType;
      }
    }

    public ChangeType Type
    {
      get
      {
        return this.chType;
      }
    }

    public string Server
    {
      get
      {
        return this.strServer;
      }
    }

    public string ResourcePath
    {
      get
      {
        return this.strResourcePath;
      }
    }

    public List<ReportProperty> Properties
    {
      get
      {
        return this._properties;
      }
    }

    public DateTime When
    {
      get
      {
        return this._when;
      }
      set
      {
        this._when = value;
      }
    }

    public string Who
    {
      get
      {
        string result;
        // A null author is reported as an empty string, so Equals treats null and empty as the
        // same.
        if ((result = this._who) == null)
        {
          result = string.Empty;
        }
        return result;
      }
    }

    public int Aux
    {
      get
      {
        return this._aux;
      }
      set
      {
        this._aux = value;
      }
    }

    public bool Admin
    {
      get
      {
        return this._admin;
      }
      set
      {
        this._admin = value;
      }
    }

    public string GetWhen()
    {
      if (this._when != DateTime.MinValue)
      {
        return this._when.ToString();
      }
      return string.Empty;
    }

    public void SetExProps(DateTime when, string who)
    {
      this._when = when;
      // A null author is stored as an empty string, unlike Clone, which copies the field as it is.
      this._who = (who ?? string.Empty);
    }

    public override bool Equals(object obj)
    {
      ReportString right_Item = obj as ReportString;
      // Properties, Aux and Admin are not compared, so two items that differ only in those count
      // as equal.
      return right_Item != null && (this.ResourcePath == right_Item.ResourcePath && this.Type == right_Item.Type && this.Server == right_Item.Server && this.When == right_Item.When && this.EventType == right_Item.EventType && this.Who == right_Item.Who);
    }

    public override int GetHashCode()
    {
      // When and Who are left out of the hash, so items that Equals finds equal always hash the
      // same. ResourcePath and Server cannot be null here because the constructor replaced null
      // with an empty string.
      return (this.ResourcePath.GetHashCode() ^ this.Server.GetHashCode()) ^ this.Type.GetHashCode() ^ this.EventType;
    }

    public static void TraceChanges(IEnumerable<ReportString> changes)
    {
    }

    public ReportString Clone()
    {
      ReportString reportString = new ReportString(this.chType, this.strServer, this.strResourcePath, this._eventType);
      // The clone gets its own list holding the same ReportProperty references, so adding or
      // removing items on one list leaves the other unchanged.
      reportString._properties.AddRange(this._properties);
      reportString._when = this._when;
      reportString._who = this._who;
      reportString._aux = this._aux;
      reportString._admin = this._admin;
      return reportString;
    }
  }
}
