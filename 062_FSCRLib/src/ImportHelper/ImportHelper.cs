/*
 * Imports a file-system scan session into the report database through Manager. When DACL or SACL
 * processing is requested, it first fills one account table from the AD user snapshots of the
 * first server session. It then sizes a security-entry cache from that table and starts the
 * session with those accounts as security names. Next, for each server session, it streams the
 * first file-system snapshot, converts and saves each unfiltered object, notifies listeners, and
 * then clears the ACL processor.
 */
using FSCRLib.ServerSessions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UFunctionsNS;
using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.DataCollectors;
using FSCRLib.Streams.Util.Readers;
using sessioninterfaces.SRSConfigurationReporting;
using ServerSession = FSCRLib.ServerSessions.Version2.ServerSession;

namespace FSCRLib.ImportHelper
{
  public class ImportHelper : ImportHelperBase
  {
    public void ImportFscrSession(
      string reposPath,
      Guid moId,
      FscrSession session,
      bool processDacl,
      bool processSacl)
    {
      string dir = null;
      if (session == null)
        throw new ArgumentNullException(v.mv(912315207));
      AccountTable accountTable = new AccountTable();
      ServerSessionHelper serverSessionHelper = new ServerSessionHelper(true, new ErrorTracer());
      foreach (ServerSession serverSession2 in session.ServerSessions)
      {
        dir = serverSessionHelper.GetServerSessionDir(reposPath, Funcs.MoIdToString(moId), serverSession2.ServerName, EditionType.FullEdition);
        if (processDacl | processSacl)
        {
          foreach (string adUsersSnapshot in serverSession2.AdUsersSnapshots)
          {
            string path = Funcs.Combine(dir, (IEnumerable<string>) new string[1]
            {
              adUsersSnapshot
            });
            accountTable.Replace((IEnumerable<AccountData>) AccountTableIo.ReadAccountTable(path).Keys);
          }
          // The loop stops after the first server session, so only that session's AD user
          // snapshots feed the account table; without ACL processing the table stays empty.
          break;
        }
      }
      // The cache limit is five times the larger of the default and the account count; if the
      // default were 1000 and there were 3000 accounts, the limit would be 15000 entries.
      this.ObjSecurityCacheSize = 5 * Math.Max(this.DefaultObjSecurityCacheSize, accountTable.Count);
      this.InitAclProcessor(this.ObjSecurityCacheSize, processDacl, processSacl);
      if (processDacl | processSacl)
      {
        ICollection<IConfRepSecurityName> names = ImportHelperBase.ConvertToSecurityNames(accountTable.Keys);
        this.Manager.InitializeSession(names, session.StartTime);
      }
      else
        this.Manager.InitializeSession(session.StartTime);
      foreach (ServerSession serverSession2 in session.ServerSessions)
      {
        // The known-node set starts with this server's own node and is passed to the ACL-aware
        // conversion.
        HashSet20<BaseNode> knownNodes = new HashSet20<BaseNode>();
        knownNodes.Put(serverSession2.Node);
        string serverSessionDir = serverSessionHelper.GetServerSessionDir(reposPath, Funcs.MoIdToString(moId), serverSession2.ServerName, EditionType.FullEdition);
        // Only the first file-system snapshot is read; a session with none skips reading but still
        // reaches the clear below.
        if (serverSession2.FileSystemSnapshots.Count > 0)
        {
          SnapshotReader reader = new SnapshotReader(serverSessionDir, serverSession2.FileSystemSnapshots[0]);
          if (processDacl | processSacl)
            this.ReadFromSnapshot(reader, session.StartTime, accountTable, serverSession2.Node, processDacl, processSacl, knownNodes);
          else
            this.ReadFromSnapshot(reader, session.StartTime, accountTable, serverSession2.Node);
        }
        this.ClearAclProcessor();
      }
    }

    /// <summary>
    /// This import path carries no ACL data: each unfiltered object is converted, saved with the
    /// flag set to false, and reported to listeners.
    /// </summary>
    private void ReadFromSnapshot(
      SnapshotReader reader,
      DateTime startTime,
      AccountTable adAccounts,
      BaseNode node)
    {
      FSObject fsObject = (FSObject) null;
      foreach (FSObject source in (IEnumerable<FSObject>) new ConveyerToReader<FSObject>((IInputConveyer<FSObject>) reader))
      {
        fsObject = source;
        if ((fsObject.FilteringMark & Filtering.Filtered) == Filtering.Filtered)
          continue;
        IConfRepObjectValue confRepObjectValue1;
        try
        {
          // A conversion failure is traced at Level100 and the object is skipped, so neither the
          // save nor the listeners run for it.
          confRepObjectValue1 = this.ConvertFSObjToObjectValue(fsObject, startTime, adAccounts, node.ServerData.ServerName);
        }
        catch (Exception ex)
        {
          this.Tracer.TraceFormatInfo(TraceLevel.Level100, ex.Message);
          continue;
        }
        this.Manager.SaveSnapshotToDatabase(confRepObjectValue1, false);
        foreach (IObjectImportListener listener in (IEnumerable<IObjectImportListener>) this.Listeners)
          listener.OnSave();
      }
    }

    /// <summary>
    /// This ACL-aware path also tracks the security-entry lists of the saved objects, to detect
    /// when their total outgrows the cache limit.
    /// </summary>
    private void ReadFromSnapshot(
      SnapshotReader reader,
      DateTime startTime,
      AccountTable adAccounts,
      BaseNode node,
      bool processDacl,
      bool processSacl,
      HashSet20<BaseNode> knownNodes)
    {
      FSObject fsObject = (FSObject) null;
      ConveyerToReader<FSObject> conveyerToReader = new ConveyerToReader<FSObject>((IInputConveyer<FSObject>) reader);
      HashSet20<List<IConfRepSecurityEntry>> secEntries = new HashSet20<List<IConfRepSecurityEntry>>();
      using (IEnumerator<FSObject> enumerator = ((IEnumerable<FSObject>) conveyerToReader).GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          FSObject current = enumerator.Current;
          fsObject = current;
          if ((fsObject.FilteringMark & Filtering.Filtered) == Filtering.Filtered)
            continue;
          IConfRepObjectValue confRepObjectValue = (IConfRepObjectValue) null;
          bool cleared = false;
          try
          {
            confRepObjectValue = this.ConvertFSObjToObjectValue2(fsObject, startTime, adAccounts, node, processDacl, processSacl, knownNodes);
            if (confRepObjectValue.DACLValue != null)
              secEntries.Put(confRepObjectValue.DACLValue.SecurityEntries);
            if (confRepObjectValue.SACLValue != null)
              secEntries.Put(confRepObjectValue.SACLValue.SecurityEntries);
            // When the entries across all collected lists exceed the limit, the set is emptied and
            // cleared is set; for example, with a limit of 5000 and lists summing to 5003, the set
            // is cleared on this object.
            if (ImportHelper.GetObjSecurityCache(secEntries.Keys) > this.ObjSecurityCacheSize)
            {
              secEntries.Clear();
              cleared = true;
            }
          }
          catch (Exception ex)
          {
            // Any failure in conversion or tracking is traced and the object is skipped without
            // being saved.
            this.Tracer.TraceFormatInfo(TraceLevel.Level100, ex.Message);
            continue;
          }
          // Passes cleared so that the save knows whether the collected set was emptied while
          // handling this object.
          this.Manager.SaveSnapshotToDatabase(confRepObjectValue, cleared);
          foreach (IObjectImportListener listener in (IEnumerable<IObjectImportListener>) this.Listeners)
            listener.OnSave();
        }
      }
    }

    /// <summary>
    /// Sums Count over every list in the collection; an empty collection gives 0.
    /// </summary>
    private static int GetObjSecurityCache(
      ICollection<List<IConfRepSecurityEntry>> ObjSecurityCache)
    {
      int num = 0;
      foreach (List<IConfRepSecurityEntry> confRepSecurityEntryList2 in (IEnumerable<List<IConfRepSecurityEntry>>) ObjSecurityCache)
        num += confRepSecurityEntryList2.Count;
      return num;
    }
  }
}
