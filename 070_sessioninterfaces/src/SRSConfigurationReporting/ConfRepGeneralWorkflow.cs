/*
 * Writes configuration-reporting data for one managed object into a database and reads session
 * information back. Each public operation gets its own DatabaseOperator from DatabaseToolsFactory,
 * built from the stored connection string and a new TimeoutRegistryReader. It opens the operator,
 * makes calls scoped by sManagedObject, and closes it again, so no connection is kept between
 * calls. The two working save methods take a flat list of property values and group consecutive
 * entries by object GUID into a ConfRepObject. For each group they write the object first and then
 * its properties. The zero-session readers return DateTime.MinValue or -1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using PrivaLio;
using PrivaLio.DataBase;
using sessioninterfaces.SRSConfigurationReporting.TemeoutManagement;

namespace sessioninterfaces.SRSConfigurationReporting;

public class ConfRepGeneralWorkflow : IConfRepGeneralWorkflow
{
  protected string sDatabase;
  protected string sConnectionString;
  protected string sManagedObject;
  protected DateTime dtSession;
  /// <summary>
  /// Passed to AddSession only by SaveSnapshotToDatabase. The two-argument constructor leaves it
  /// false.
  /// </summary>
  protected bool bIfZeroSession;
  protected string sFormat = ResourceLoader.ResolveString(520486019);
  protected CultureInfo provider = CultureInfo.InvariantCulture;
  protected int intMaxQuerySize = 1;
  /// <summary>
  /// Property names whose ctRemove changes are still written by SaveChangesToDatabase. Both
  /// constructors fill it through InitializeDoubledProperties, and only its keys are read in this
  /// class.
  /// </summary>
  protected Dictionary<string, string> dDoubledProperties = new Dictionary<string, string>();
  /// <summary>
  /// Property names are compared with these case-insensitively: a match fills
  /// ConfRepObject.ObjectName or ObjectPath while values are grouped. _sSid serves only as a key of
  /// dDoubledProperties.
  /// </summary>
  protected readonly string _sName = ResourceLoader.ResolveString(520486115);
  protected readonly string _sObjectPath = ResourceLoader.ResolveString(520471431);
  protected readonly string _sSid = ResourceLoader.ResolveString(520486120);

  public ConfRepGeneralWorkflow(string ConnectionString, string ManagedObject)
  {
    this.sConnectionString = ConnectionString;
    this.sManagedObject = ManagedObject;
    // Must run in every constructor, because SaveChangesToDatabase decides from these keys which
    // removals reach the database.
    this.InitializeDoubledProperties();
  }

  public ConfRepGeneralWorkflow(string ConnectionString, string ManagedObject, bool bIfZeroSession)
  {
    this.sConnectionString = ConnectionString;
    this.bIfZeroSession = bIfZeroSession;
    this.sManagedObject = ManagedObject;
    this.InitializeDoubledProperties();
  }

  public virtual void SaveChangesToDatabase(List<IConfRepChanges> ChangesList)
  {
    // An empty list returns before any connection is opened, which also keeps ChangesList[0] below
    // from failing.
    if (ChangesList.Count <= 0)
      return;
    try
    {
      Trace.TraceInformation(ResourceLoader.ResolveString(520486136), new object[1]
      {
        (object) ChangesList.Count.ToString()
      });
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      // The first change's session is registered once, with true as the second argument whatever
      // bIfZeroSession holds. Every object written in this call gets this session, whatever
      // session later items carry.
      IConfRepSession session = ChangesList[0].Value.Session;
      databaseOperator.AddSession(session, true, this.sManagedObject);
      // An empty currentGuid means no group is open yet. obj and values collect the object being
      // built from consecutive ctAdd items.
      string currentGuid = string.Empty;
      ConfRepObject obj = new ConfRepObject();
      List<IConfRepPropertyValue> values = new List<IConfRepPropertyValue>();
      foreach (IConfRepChanges item in ChangesList)
      {
        Trace.TraceInformation(ResourceLoader.ResolveString(520485933), new object[1]
        {
          (object) item.ObjectChangeType.ToString()
        });
        IConfRepPropertyValue confRepPropertyValue = item.Value;
        Trace.TraceInformation(ResourceLoader.ResolveString(520485903), (object) confRepPropertyValue.Session.SessionDate);
        Trace.TraceInformation(ResourceLoader.ResolveString(520485985), (object) confRepPropertyValue.ObjectGUID);
        Trace.TraceInformation(ResourceLoader.ResolveString(520485958), (object) confRepPropertyValue.ObjectType.ObjectTypeName);
        Trace.TraceInformation(ResourceLoader.ResolveString(520486310), (object) confRepPropertyValue.ObjectProperty.ObjectOriginalPropertyName);
        Trace.TraceInformation(ResourceLoader.ResolveString(520486287), (object) confRepPropertyValue.ObjectProperty.ObjectPropertyName);
        Trace.TraceInformation(ResourceLoader.ResolveString(520486368), (object) confRepPropertyValue.BeforeValue);
        Trace.TraceInformation(ResourceLoader.ResolveString(520486350), (object) confRepPropertyValue.Value);
        switch (item.ObjectChangeType)
        {
          case ChangeType.ctAdd:
            if (currentGuid == string.Empty)
              currentGuid = confRepPropertyValue.ObjectGUID;
            // Grouping only looks at the previous add. For the sequence A, A, B, A, object A is
            // written twice, once for the first two items and once for the last.
            if (currentGuid == confRepPropertyValue.ObjectGUID)
            {
              if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectPropertyName, this._sName, true) == 0)
                obj.ObjectName = confRepPropertyValue.Value.ToString();
              else if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectPropertyName, this._sObjectPath, true) == 0)
                obj.ObjectPath = confRepPropertyValue.Value.ToString();
              values.Add(confRepPropertyValue);
              continue;
            }
            // The GUID has changed, so the buffered group is written. GUID and type come from its
            // first value. Example: adds A.name, A.path, B.name write object A with two properties
            // when B.name arrives.
            obj.ObjectGUID = values[0].ObjectGUID;
            obj.ObjectType = values[0].ObjectType.ObjectTypeName;
            obj.Session = session;
            // Without a name property, the name is the part of the path after the last separator.
            // If the separator does not occur, LastIndexOf gives -1, so the whole path becomes the
            // name.
            if (string.IsNullOrEmpty(obj.ObjectName) && !string.IsNullOrEmpty(obj.ObjectPath))
              obj.ObjectName = obj.ObjectPath.Substring(obj.ObjectPath.LastIndexOf(ResourceLoader.ResolveString(520470781)) + 1);
            // The object row must exist before AddUpdateProperty writes its property values.
            databaseOperator.AddObject(obj, this.sManagedObject);
            foreach (IConfRepPropertyValue propertyValue in values)
              databaseOperator.AddUpdateProperty(propertyValue, this.sManagedObject);
            obj = new ConfRepObject();
            values.Clear();
            // The current item opens the next group, so it is buffered here rather than lost.
            currentGuid = confRepPropertyValue.ObjectGUID;
            if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectPropertyName, this._sName, true) == 0)
              obj.ObjectName = confRepPropertyValue.Value.ToString();
            if (string.Compare(confRepPropertyValue.ObjectProperty.ObjectPropertyName, this._sObjectPath, true) == 0)
              obj.ObjectPath = confRepPropertyValue.Value.ToString();
            values.Add(confRepPropertyValue);
            continue;
          // Removals do not touch currentGuid or the open group. Only those whose property name is
          // a dDoubledProperties key are written, and they are written at once, ahead of the
          // still-buffered add group.
          case ChangeType.ctRemove:
            if (this.dDoubledProperties.ContainsKey(confRepPropertyValue.ObjectProperty.ObjectPropertyName))
              databaseOperator.AddUpdateProperty(confRepPropertyValue, this.sManagedObject);
            continue;
          // Modifications are logged above but not written.
          case ChangeType.ctModify:
            continue;
          default:
            continue;
        }
      }
      // The last group has no following GUID change to trigger its write, so it is flushed here.
      if (values.Count > 0)
      {
        obj.ObjectGUID = values[0].ObjectGUID;
        obj.ObjectType = values[0].ObjectType.ObjectTypeName;
        obj.Session = session;
        if (string.IsNullOrEmpty(obj.ObjectName) && !string.IsNullOrEmpty(obj.ObjectPath))
          obj.ObjectName = obj.ObjectPath.Substring(obj.ObjectPath.LastIndexOf(ResourceLoader.ResolveString(520470781)) + 1);
        databaseOperator.AddObject(obj, this.sManagedObject);
        foreach (IConfRepPropertyValue propertyValue in values)
          databaseOperator.AddUpdateProperty(propertyValue, this.sManagedObject);
      }
      databaseOperator.CloseConnection();
    }
    catch (Exception ex)
    {
      throw ex;
    }
  }

  /// <summary>
  /// Unlike SaveChangesToDatabase, this treats every entry as a value to store. Each object is
  /// inserted with AddObjectReturnGuid and its properties are linked through the returned id.
  /// </summary>
  public virtual void SaveSnapshotToDatabase(List<IConfRepPropertyValue> ObjectsList)
  {
    if (ObjectsList.Count <= 0)
      return;
    try
    {
      Trace.TraceInformation(ResourceLoader.ResolveString(520486267));
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      IConfRepSession session = ObjectsList[0].Session;
      // The caller's bIfZeroSession decides how the session is registered, which is how a zero
      // session can be created.
      databaseOperator.AddSession(session, this.bIfZeroSession, this.sManagedObject);
      string currentGuid = string.Empty;
      ConfRepObject obj = new ConfRepObject();
      List<IConfRepPropertyValue> values = new List<IConfRepPropertyValue>();
      int processedCount = 0;
      foreach (IConfRepPropertyValue item in ObjectsList)
      {
        ++processedCount;
        if (currentGuid == string.Empty)
          currentGuid = item.ObjectGUID;
        // Because processedCount reaches ObjectsList.Count on the final item, that item always
        // takes the else branch, which writes the group buffered so far. A GUID change takes the
        // same branch earlier.
        if (currentGuid == item.ObjectGUID && processedCount < ObjectsList.Count)
        {
          if (string.Compare(item.ObjectProperty.ObjectPropertyName, this._sName, true) == 0)
            obj.ObjectName = item.Value.ToString();
          else if (string.Compare(item.ObjectProperty.ObjectPropertyName, this._sObjectPath, true) == 0)
            obj.ObjectPath = item.Value.ToString();
          values.Add(item);
        }
        else
        {
          obj.ObjectGUID = values[0].ObjectGUID;
          obj.ObjectType = values[0].ObjectType.ObjectTypeName;
          obj.Session = session;
          // The returned int identifies the inserted object for AddProperty. No name is derived
          // from the path on this path.
          int objectId = databaseOperator.AddObjectReturnGuid(obj, this.sManagedObject);
          foreach (IConfRepPropertyValue propertyValue in values)
            databaseOperator.AddProperty(propertyValue, objectId);
          obj = new ConfRepObject();
          values.Clear();
          currentGuid = item.ObjectGUID;
          if (string.Compare(item.ObjectProperty.ObjectPropertyName, this._sName, true) == 0)
            obj.ObjectName = item.Value.ToString();
          if (string.Compare(item.ObjectProperty.ObjectPropertyName, this._sObjectPath, true) == 0)
            obj.ObjectPath = item.Value.ToString();
          values.Add(item);
        }
      }
      databaseOperator.CloseConnection();
      Trace.TraceInformation(ResourceLoader.ResolveString(520486568));
    }
    catch (Exception ex)
    {
      throw ex;
    }
  }

  /// <summary>
  /// Both object-based overloads always throw, so only the property-value overloads above store
  /// anything.
  /// </summary>
  public virtual void SaveChangesToDatabase(List<IConfRepObjectChanges> ChangesList)
  {
    throw new Exception(ResourceLoader.ResolveString(520471182));
  }

  public virtual void SaveSnapshotToDatabase(List<IConfRepObjectValue> ObjectsList)
  {
    throw new Exception(ResourceLoader.ResolveString(520471182));
  }

  /// <summary>
  /// Each delete and query method below opens a fresh operator and closes it after one call. The
  /// productCode overloads only narrow the call by product.
  /// </summary>
  public virtual void DeleteZeroSession()
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    databaseOperator.DeleteZeroSession(this.sManagedObject);
    databaseOperator.CloseConnection();
  }

  public virtual void DeleteZeroSession(int productCode)
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    databaseOperator.DeleteZeroSession(this.sManagedObject, productCode);
    databaseOperator.CloseConnection();
  }

  public virtual void DeleteSession(IConfRepSession Session)
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    // Both DeleteSession overloads pass false as the second argument to the operator.
    databaseOperator.DeleteSession(Session, false, this.sManagedObject);
    databaseOperator.CloseConnection();
  }

  public virtual void DeleteSession(IConfRepSession Session, int productCode)
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    databaseOperator.DeleteSession(Session, false, this.sManagedObject, productCode);
    databaseOperator.CloseConnection();
  }

  public virtual List<DateTime> GetAvailableSessionsDateTime()
  {
    List<DateTime> dateTimeList = new List<DateTime>();
    // Each session is cast to ConfRepSession to read SessionDate, so another IConfRepSession
    // implementation in the list raises InvalidCastException.
    using (List<IConfRepSession>.Enumerator enumerator = this.GetAvailableSessions().GetEnumerator())
    {
      while (enumerator.MoveNext())
        dateTimeList.Add(((ConfRepSession) enumerator.Current).SessionDate);
    }
    return dateTimeList;
  }

  public virtual List<DateTime> GetAvailableSessionsDateTime(int productCode)
  {
    List<DateTime> dateTimeList = new List<DateTime>();
    using (List<IConfRepSession>.Enumerator enumerator = this.GetAvailableSessions(productCode).GetEnumerator())
    {
      while (enumerator.MoveNext())
        dateTimeList.Add(((ConfRepSession) enumerator.Current).SessionDate);
    }
    return dateTimeList;
  }

  public virtual List<IConfRepSession> GetAvailableSessions()
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    List<IConfRepSession> availableSessions = databaseOperator.GetAvailableSessions(this.sManagedObject);
    databaseOperator.CloseConnection();
    return availableSessions;
  }

  public virtual List<IConfRepSession> GetAvailableSessions(int productCode)
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    List<IConfRepSession> source = databaseOperator.GetAvailableSessions(this.sManagedObject, productCode);
    databaseOperator.CloseConnection();
    return source;
  }

  public virtual void DeleteTables()
  {
    // Bypasses DatabaseOperator and uses SqlClient directly: sDatabase is substituted into the
    // ConfRepQuery.DeleteTables template and run as one command.
    SqlConnection sqlConnection = new SqlConnection(this.sConnectionString);
    sqlConnection.Open();
    SqlCommand sqlCommand = sqlConnection.CreateCommand();
    sqlCommand.CommandText = string.Format(ConfRepQuery.DeleteTables, (object) this.sDatabase);
    sqlCommand.ExecuteNonQuery();
    sqlConnection.Close();
  }

  public virtual bool IfZeroSessionExists()
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    DateTime zeroSessionDateTime = databaseOperator.GetZeroSessionDateTime(this.sManagedObject);
    databaseOperator.CloseConnection();
    // DateTime.MinValue from the operator is the marker for no zero session.
    return zeroSessionDateTime != DateTime.MinValue;
  }

  public virtual bool IfZeroSessionExists(int productCode)
  {
    DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
    databaseOperator.OpenConnection();
    DateTime zeroSessionDateTime = databaseOperator.GetZeroSessionDateTime(this.sManagedObject, productCode);
    databaseOperator.CloseConnection();
    return zeroSessionDateTime != DateTime.MinValue;
  }

  /// <summary>
  /// Uses the managedObject argument rather than sManagedObject.
  /// </summary>
  public virtual int GetZeroSessionId(string managedObject, int productCode)
  {
    try
    {
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      int sessionId = databaseOperator.GetZeroSessionId(managedObject, productCode);
      databaseOperator.CloseConnection();
      return sessionId;
    }
    catch
    {
      // Any exception, including a failure to connect, becomes -1.
      return -1;
    }
  }

  public virtual DateTime GetZeroSessionFullDateTime()
  {
    try
    {
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      DateTime sessionFullDateTime = databaseOperator.GetZeroSessionFullDateTime(this.sManagedObject);
      databaseOperator.CloseConnection();
      return sessionFullDateTime;
    }
    catch
    {
      // Callers cannot tell a failed query from a missing zero session, since both yield
      // DateTime.MinValue.
      return DateTime.MinValue;
    }
  }

  public virtual DateTime GetZeroSessionDateTime(int productCode)
  {
    try
    {
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      DateTime zeroSessionDateTime = databaseOperator.GetZeroSessionDateTime(this.sManagedObject, productCode);
      databaseOperator.CloseConnection();
      return zeroSessionDateTime;
    }
    catch
    {
      return DateTime.MinValue;
    }
  }

  public virtual DateTime GetZeroSessionFullDateTime(int productCode)
  {
    try
    {
      DatabaseOperator databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, this.sConnectionString, new TimeoutRegistryReader());
      databaseOperator.OpenConnection();
      DateTime sessionFullDateTime = databaseOperator.GetZeroSessionFullDateTime(this.sManagedObject, productCode);
      databaseOperator.CloseConnection();
      return sessionFullDateTime;
    }
    catch
    {
      return DateTime.MinValue;
    }
  }

  /// <summary>
  /// Maps the name, object path and SID property names to resolved strings. SaveChangesToDatabase
  /// only checks whether a key is present.
  /// </summary>
  private void InitializeDoubledProperties()
  {
    this.dDoubledProperties[this._sName] = ResourceLoader.ResolveString(520486557);
    this.dDoubledProperties[this._sObjectPath] = ResourceLoader.ResolveString(520486636);
    this.dDoubledProperties[this._sSid] = ResourceLoader.ResolveString(520486651);
  }
}
