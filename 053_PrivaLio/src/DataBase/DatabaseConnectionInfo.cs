/*
 * Holds the settings for one database connection: server, database name, user name, password and a
 * flag for Windows authentication. Each value sits in a private field behind a virtual get/set
 * property, so a subclass can override how a value is read or stored. Nothing is checked or
 * defaulted, and every field stays null or false until it is set.
 */
using System.Diagnostics;

/** @file */
namespace PrivaLio.Database
{
  public class DatabaseConnectionInfo
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _serverName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _databaseName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _userName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _password;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _windowsAuthentication;

    public virtual string ServerName
    {
      get
      {
        return this._serverName;
      }
      set
      {
        this._serverName = value;
      }
    }

    public virtual string DatabaseName
    {
      get
      {
        return this._databaseName;
      }
      set
      {
        this._databaseName = value;
      }
    }

    public virtual bool WindowsAuthentication
    {
      get
      {
        return this._windowsAuthentication;
      }
      set
      {
        this._windowsAuthentication = value;
      }
    }

    public virtual string UserName
    {
      get
      {
        return this._userName;
      }
      set
      {
        this._userName = value;
      }
    }

    public virtual string Password
    {
      get
      {
        return this._password;
      }
      set
      {
        this._password = value;
      }
    }
  }
}
