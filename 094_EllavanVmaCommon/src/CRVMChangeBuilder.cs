/*
 * Compares two compressed snapshots of object state and builds a CRVMChanges list of added,
 * removed, modified, collected and reverted objects. Compare decompresses both files and reads
 * them side by side, using ReadElem to pass the meta-info header lines. It pairs objects by guid
 * and, when they fall out of step, looks ahead and rewinds the readers to line them up again. Each
 * candidate change goes through AddChange, which filters, maps and counts it, and TryCollect,
 * which joins an add and a remove that share an id into one collected-object change. HideProps
 * fills the per-guid _Dependencies table that AddChange then uses to drop details, and that table
 * stays on the instance between Compare calls.
 */
namespace Ellavan.Vma.Common
{
  using PrivaLio;
  using PrivaLio.DataBase;
  using PrivaLio.DataBase.CRVM;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Security.Cryptography;
  using System.Threading;

  /// <summary>
  /// Holds no per-comparison state except _Dependencies, so one instance can run Compare more than
  /// once, but dependencies recorded in an earlier run still apply in later ones.
  /// </summary>
  public class CRVMChangeBuilder
  {
      /// <summary>
      /// Supplies every filtering and mapping rule used here: which types and properties are
      /// reported, version-based omission, value and name mapping, merging, and the
      /// cross-referenced and dependent property lists.
      /// </summary>
      private readonly CRVMObjectHandler _crvmObjectHandler;

      /// <summary>
      /// Checked at the top of every loop in Compare, so cancelling ends a comparison with
      /// OperationCanceledException at the next object.
      /// </summary>
      private readonly CancellationToken _cancellationToken;

      /// <summary>
      /// Maps an object guid to a List&lt;string&gt; of dependent property names. HideProps writes
      /// it and AddChange reads it. Nothing in this class removes entries.
      /// </summary>
      private Hashtable _Dependencies = new Hashtable();

      public CRVMChangeBuilder(CRVMObjectHandler crvmObjectHandler, CancellationToken cancellationToken)
      {
          this._crvmObjectHandler = crvmObjectHandler;
          this._cancellationToken = cancellationToken;
      }

      /// <summary>
      /// Forces a full blocking collection once every 101 calls: the counter reaches 101, passes
      /// the &gt; 100 test, and is reset to 0. Compare calls it once per step in which both
      /// snapshots supplied an object.
      /// </summary>
      private void CheckMem(ref int counter)
      {
          counter++;
          if (counter > 100)
          {
              counter = 0;
              GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
              GC.WaitForPendingFinalizers();
          }
      }

      /// <summary>
      /// Returns a CRVMChanges that carries conf_info. When either file name is null or empty, no
      /// file is opened and an empty result comes back. Exceptions are logged, stray ".sorted"
      /// files are removed, and the exception is rethrown.
      /// </summary>
      public CRVMChanges Compare(string fname1, string fname2, Hashtable conf_info)
      {
          CRVMChanges changes = new CRVMChanges();
          changes.conf_info = conf_info;
          if (!string.IsNullOrEmpty(fname1) && !string.IsNullOrEmpty(fname2))
          {
              // Incremented by CRVMObject.CompareTo through ComparePair; it is only reported in
              // the trace at the end.
              int collectedDuplicates = 0;
              // Counts modifications dropped in the final pass because none of their details
              // survived.
              int removed = 0;
              // Counts changes that AddChange rejected: unreported types, omitted upgrades,
              // unaudited classes, or modifications with no details left.
              int otherUnchanged = 0;
              // The sizes are read before the try block, so a missing input file throws here and
              // the cleanup in the catch block does not run.
              Trace.TraceInformation("Opening objects state snapshots from files {0} ({1} Bytes) and {2} ({3} Bytes)", new object[] { fname1, new FileInfo(fname1).Length, fname2, new FileInfo(fname2).Length });
              string file1 = null;
              string file2 = null;
              try
              {
                  // Each call writes a "Decompressed"-prefixed copy next to its source. The paths
                  // are kept so the finally block can delete them.
                  file1 = this.DecompressFile(fname1);
                  file2 = this.DecompressFile(fname2);
                  Trace.TraceInformation("Sorting objects state snapshots from files {0} ({1} Bytes) and {2} ({3} Bytes)", new object[] { file1, new FileInfo(file1).Length, file2, new FileInfo(file2).Length });
                  using (StreamReader reader = new StreamReader(file1, System.Text.Encoding.Unicode))
                  {
                      using (StreamReader reader2 = new StreamReader(file2, System.Text.Encoding.Unicode))
                      {
                          // Multiplier from characters to bytes: 2 when the reader uses UTF-16. It
                          // turns line lengths into the byte offsets needed for Seek.
                          int num4 = 1;
                          if (reader.CurrentEncoding == System.Text.Encoding.Unicode)
                          {
                              num4 = 2;
                          }
                          int num5 = 1;
                          if (reader2.CurrentEncoding == System.Text.Encoding.Unicode)
                          {
                              num5 = 2;
                          }
                          string target = null;
                          string str2 = null;
                          HashSet<string> auditedObjects1 = null;
                          HashSet<string> auditedObjects2 = null;
                          int version1 = 0;
                          int version2 = 0;
                          bool isFirst = true;
                          int minVersion = 0;
                          int maxVersion = 0;
                          // Byte offset of reader's next unread line. It starts at 2, the size of
                          // a UTF-16 byte order mark, when the reader uses UTF-16.
                          long num9 = 0L;
                          if (reader.CurrentEncoding == System.Text.Encoding.Unicode)
                          {
                              num9 = 2L;
                          }
                          // Same byte offset for reader2, also starting past a two-byte byte order
                          // mark.
                          long num11 = 0L;
                          if (reader2.CurrentEncoding == System.Text.Encoding.Unicode)
                          {
                              num11 = 2L;
                          }
                          int iter = 0;
                          // Neither catalog table is assigned anywhere in this method, so
                          // FillFields always receives null for both.
                          Hashtable catalogFSInfo1 = null;
                          Hashtable catalogFSInfo2 = null;
                          // Keyed by CRVMChangeElem.GetId(). It holds the first add or remove seen
                          // for an id until the opposite change with the same id turns up, which
                          // TryCollect then merges.
                          Dictionary<string, (CRVMObject, CRVMChangeElem)> dependentObjectChanges = new Dictionary<string, (CRVMObject, CRVMChangeElem)>();
                          // Receives the stored change elements that TryCollect turned into
                          // collected-object changes. The final pass uses it to drop
                          // MembershipDstRecord details that point at their paths.
                          List<CRVMChangeElem> deletedDependentObjChanges = new List<CRVMChangeElem>();
                          FileInfo info = new FileInfo(fname2);
                          CRVMObject newElement = null;
                          CRVMObject oldElement = null;
                          CancellationToken cancellationToken;
                          // Each pass takes the next object line from both snapshots. Equal guids
                          // are compared as a pair, differing guids start a look-ahead, and when
                          // only one stream has lines left, its objects become adds or removes.
                          while (true)
                          {
                              cancellationToken = this._cancellationToken;
                              cancellationToken.ThrowIfCancellationRequested();
                              // Offsets before this step's reads. A look-ahead that finds one
                              // side's object later in the other file rewinds that other file to
                              // here, so the object is read again and paired.
                              long num13 = num9;
                              long num14 = num11;
                              string strA = ReadElem(reader, num4, ref num9, ref target, ref auditedObjects1, ref version1, isFirst);
                              string strB = ReadElem(reader2, num5, ref num11, ref str2, ref auditedObjects2, ref version2, isFirst);
                              // Version numbers are only taken from the header on the first read.
                              // With version1 3 and version2 5, every OmitUpgrade check gets
                              // minVersion 3 and maxVersion 5.
                              if (isFirst)
                              {
                                  isFirst = false;
                                  minVersion = Math.Min(version1, version2);
                                  maxVersion = Math.Max(version1, version2);
                              }
                              // Both snapshots are exhausted, so the main scan is over and the
                              // clean-up pass below runs.
                              if ((strA == null) && (strB == null))
                              {
                                  break;
                              }
                              // Snapshots of different targets are not compared. The loop stops
                              // and only changes found so far are returned; on the first pass that
                              // means none. Two snapshots without a target both yield null and
                              // count as equal.
                              if (target != str2)
                              {
                                  Trace.TraceWarning("Detected database mismatch: database with ID " + target + " can't be compared with database with ID " + str2 + ".");
                                  break;
                              }
                              CRVMObject newObj = null;
                              CRVMChangeElem item = new CRVMChangeElem();
                              // Exactly one stream still has lines, since the both-null case has
                              // already left the loop. Lines only in the new snapshot are adds,
                              // and lines only in the old snapshot are removes.
                              if (strA == null)
                              {
                                  newObj = new CRVMObject(strB);
                                  item.ctChangeType = ChangeType.ctAdd;
                              }
                              if (strB == null)
                              {
                                  newObj = new CRVMObject(strA);
                                  item.ctChangeType = ChangeType.ctRemove;
                              }
                              if (newObj != null)
                              {
                                  // Objects whose line could not be parsed into a valid object are
                                  // skipped without any change or count.
                                  if (!newObj.IsFailedObject)
                                  {
                                      newObj.FillFields(catalogFSInfo1, catalogFSInfo2, null);
                                      item.strObjectPath = newObj.m_strObjectPath;
                                      item.strObjectType = newObj.m_strObjectType;
                                      item.WhenChanged = newObj.GetWhenChanged();
                                      item.strObjectGuid = newObj.m_guid;
                                      // An add reports every property as going from empty to its
                                      // current value, with the object's change time.
                                      if (item.ctChangeType == ChangeType.ctAdd)
                                      {
                                          foreach (CRVMProp prop2 in newObj.m_arrProps.Values)
                                          {
                                              CRVMChangeDetails details2 = new CRVMChangeDetails();
                                              details2.strPropName = prop2.m_name;
                                              details2.bOldEmpty = true;
                                              details2.strOldVal = null;
                                              details2.strNewVal = prop2.m_value;
                                              details2.WhenChanged = item.WhenChanged;
                                              item.arrDetails.Add(details2);
                                          }
                                      }
                                      else
                                      {
                                          // For a remove, the details are not added to the element
                                          // here. Whether each one is attached is left to
                                          // checkDetail2Keep.
                                          foreach (CRVMProp prop3 in newObj.m_arrProps.Values)
                                          {
                                              CRVMChangeDetails details3 = new CRVMChangeDetails();
                                              details3.strPropName = prop3.m_name;
                                              details3.bNewEmpty = true;
                                              details3.strOldVal = prop3.m_value;
                                              this._crvmObjectHandler.checkDetail2Keep(item, details3, newObj.m_strObjectType + "$" + prop3.m_name, true);
                                          }
                                      }
                                      // The object is passed as the old side for a remove and as
                                      // the new side for an add. Only an accepted change goes on
                                      // to TryCollect.
                                      if (this.AddChange((item.ctChangeType == ChangeType.ctAdd) ? null : newObj, (item.ctChangeType == ChangeType.ctAdd) ? newObj : null, item, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref otherUnchanged))
                                      {
                                          newElement = newObj;
                                          // A non-null result means the opposite change for the
                                          // same id was seen earlier. The pair is then compared as
                                          // a modification, and this element is not added on its
                                          // own.
                                          oldElement = this.TryCollect(newObj, item, dependentObjectChanges, deletedDependentObjChanges, changes);
                                          if (oldElement != null)
                                          {
                                              // After a remove, the stored object is the added
                                              // one, so the two are swapped to give ComparePair
                                              // (old = removed, new = added).
                                              if (item.ctChangeType == ChangeType.ctRemove)
                                              {
                                                  CRVMObject obj3 = newElement;
                                                  newElement = oldElement;
                                                  oldElement = obj3;
                                              }
                                              this.ComparePair(oldElement, newElement, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref collectedDuplicates, ref otherUnchanged);
                                          }
                                          else
                                          {
                                              changes.changes.Add(item);
                                          }
                                      }
                                  }
                              }
                              else
                              {
                                  // Advances both offsets past the two object lines, counting 2
                                  // characters for CR LF. A 10-character line in UTF-16 moves the
                                  // offset by (10 + 2) * 2 = 24 bytes. num16 and num17 are the
                                  // offsets just past these lines.
                                  num9 += (strA.Length + 2) * num4;
                                  num11 += (strB.Length + 2) * num5;
                                  long num16 = num9;
                                  long num17 = num11;
                                  oldElement = new CRVMObject(strA);
                                  newElement = new CRVMObject(strB);
                                  // Equal guids mean the same object is in both snapshots, and its
                                  // properties are compared. A failed parse on either side skips
                                  // the pair.
                                  if (oldElement.m_guid.CompareTo(newElement.m_guid) == 0)
                                  {
                                      if (oldElement.IsFailedObject || newElement.IsFailedObject)
                                      {
                                          continue;
                                      }
                                      oldElement.FillFields(catalogFSInfo1, catalogFSInfo2, null);
                                      newElement.FillFields(catalogFSInfo1, catalogFSInfo2, null);
                                      this.ComparePair(oldElement, newElement, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref collectedDuplicates, ref otherUnchanged);
                                  }
                                  else
                                  {
                                      // The guids differ, so both files are read further in step.
                                      // list collects old-side objects and list2 new-side objects
                                      // until one side reaches the other side's current object, or
                                      // both files end.
                                      PaginatedList list = new PaginatedList();
                                      PaginatedList list2 = new PaginatedList();
                                      list.Add(oldElement);
                                      list2.Add(newElement);
                                      while (true)
                                      {
                                          cancellationToken = this._cancellationToken;
                                          cancellationToken.ThrowIfCancellationRequested();
                                          long num18 = num9;
                                          long num19 = num11;
                                          strA = reader.ReadLine();
                                          strB = reader2.ReadLine();
                                          // Neither file contained the other side's object. Only
                                          // oldElement and newElement are kept, as one remove and
                                          // one add, and both readers go back to just after them
                                          // so the next objects are scanned normally.
                                          if ((strA == null) && (strB == null))
                                          {
                                              if (list2.Count > 1)
                                              {
                                                  list2.RemoveRange(1, list2.Count - 1);
                                              }
                                              if (list.Count > 1)
                                              {
                                                  list.RemoveRange(1, list.Count - 1);
                                              }
                                              // DiscardBufferedData is needed after every Seek,
                                              // otherwise the StreamReader would keep returning
                                              // lines from its old buffer.
                                              reader.BaseStream.Seek(num16, SeekOrigin.Begin);
                                              reader.DiscardBufferedData();
                                              num9 = num16;
                                              reader2.BaseStream.Seek(num17, SeekOrigin.Begin);
                                              reader2.DiscardBufferedData();
                                              num11 = num17;
                                              break;
                                          }
                                          CRVMObject obj5 = null;
                                          if (strA != null)
                                          {
                                              num9 += (strA.Length + 2) * num4;
                                              obj5 = new CRVMObject(strA);
                                          }
                                          CRVMObject obj6 = null;
                                          if (strB != null)
                                          {
                                              num11 += (strB.Length + 2) * num5;
                                              obj6 = new CRVMObject(strB);
                                          }
                                          // The old file reached the current new object, so the
                                          // old objects gathered in list before it are removes.
                                          // list2 is emptied, reader2 goes back before newElement,
                                          // and reader goes back before obj5, so the two are
                                          // paired on the next pass.
                                          if ((obj5 != null) && (obj5.m_guid.CompareTo(newElement.m_guid) == 0))
                                          {
                                              list2.Clear();
                                              reader2.BaseStream.Seek(num14, SeekOrigin.Begin);
                                              reader2.DiscardBufferedData();
                                              num11 = num14;
                                              reader.BaseStream.Seek(num18, SeekOrigin.Begin);
                                              reader.DiscardBufferedData();
                                              num9 = num18;
                                              break;
                                          }
                                          // The new file reached the current old object, so the
                                          // new objects gathered in list2 are adds. list is
                                          // emptied, reader goes back before oldElement, and
                                          // reader2 goes back before obj6 for pairing.
                                          if ((obj6 != null) && (obj6.m_guid.CompareTo(oldElement.m_guid) == 0))
                                          {
                                              list.Clear();
                                              reader.BaseStream.Seek(num13, SeekOrigin.Begin);
                                              reader.DiscardBufferedData();
                                              num9 = num13;
                                              reader2.BaseStream.Seek(num19, SeekOrigin.Begin);
                                              reader2.DiscardBufferedData();
                                              num11 = num19;
                                              break;
                                          }
                                          if (obj5 != null)
                                          {
                                              list.Add(obj5);
                                          }
                                          if (obj6 != null)
                                          {
                                              list2.Add(obj6);
                                          }
                                      }
                                      // Adds are handled before removes in each look-ahead block.
                                      // Each becomes a ctAdd element whose properties all go from
                                      // empty to their values, like the single add above.
                                      foreach (CRVMObject obj7 in list2)
                                      {
                                          cancellationToken = this._cancellationToken;
                                          cancellationToken.ThrowIfCancellationRequested();
                                          if (!obj7.IsFailedObject)
                                          {
                                              CRVMChangeElem elem2 = new CRVMChangeElem();
                                              obj7.FillFields(null);
                                              elem2.ctChangeType = ChangeType.ctAdd;
                                              elem2.strObjectPath = obj7.m_strObjectPath;
                                              elem2.strObjectType = obj7.m_strObjectType;
                                              elem2.WhenChanged = obj7.GetWhenChanged();
                                              elem2.strObjectGuid = obj7.m_guid;
                                              foreach (CRVMProp prop5 in obj7.m_arrProps.Values)
                                              {
                                                  CRVMChangeDetails details5 = new CRVMChangeDetails();
                                                  details5.strPropName = prop5.m_name;
                                                  details5.bOldEmpty = true;
                                                  details5.strOldVal = null;
                                                  details5.strNewVal = prop5.m_value;
                                                  details5.WhenChanged = elem2.WhenChanged;
                                                  elem2.arrDetails.Add(details5);
                                              }
                                              if (this.AddChange(null, obj7, elem2, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref otherUnchanged))
                                              {
                                                  newElement = obj7;
                                                  // obj7 is the added side here, so a collected
                                                  // partner from TryCollect is already the old object
                                                  // and no swap is needed.
                                                  oldElement = this.TryCollect(obj7, elem2, dependentObjectChanges, deletedDependentObjChanges, changes);
                                                  if (oldElement != null)
                                                  {
                                                      this.ComparePair(oldElement, newElement, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref collectedDuplicates, ref otherUnchanged);
                                                  }
                                                  else
                                                  {
                                                      changes.changes.Add(elem2);
                                                  }
                                              }
                                          }
                                      }
                                      // Removes from the look-ahead block. Their details go
                                      // through checkDetail2Keep instead of being added directly.
                                      foreach (CRVMObject obj8 in list)
                                      {
                                          cancellationToken = this._cancellationToken;
                                          cancellationToken.ThrowIfCancellationRequested();
                                          if (!obj8.IsFailedObject)
                                          {
                                              CRVMChangeElem elem3 = new CRVMChangeElem();
                                              obj8.FillFields(null);
                                              elem3.ctChangeType = ChangeType.ctRemove;
                                              elem3.strObjectPath = obj8.m_strObjectPath;
                                              elem3.strObjectType = obj8.m_strObjectType;
                                              elem3.WhenChanged = obj8.GetWhenChanged();
                                              elem3.strObjectGuid = obj8.m_guid;
                                              foreach (CRVMProp prop6 in obj8.m_arrProps.Values)
                                              {
                                                  CRVMChangeDetails details6 = new CRVMChangeDetails();
                                                  details6.strPropName = prop6.m_name;
                                                  details6.bNewEmpty = true;
                                                  details6.strOldVal = prop6.m_value;
                                                  this._crvmObjectHandler.checkDetail2Keep(elem3, details6, obj8.m_strObjectType + "$" + prop6.m_name, true);
                                              }
                                              if (this.AddChange(obj8, null, elem3, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref otherUnchanged))
                                              {
                                                  oldElement = obj8;
                                                  // obj8 is the removed side, so TryCollect's result,
                                                  // the earlier added object, becomes the new side of
                                                  // the comparison.
                                                  newElement = this.TryCollect(obj8, elem3, dependentObjectChanges, deletedDependentObjChanges, changes);
                                                  if (newElement != null)
                                                  {
                                                      this.ComparePair(oldElement, newElement, changes, minVersion, maxVersion, auditedObjects1, auditedObjects2, ref collectedDuplicates, ref otherUnchanged);
                                                  }
                                                  else
                                                  {
                                                      changes.changes.Add(elem3);
                                                  }
                                              }
                                          }
                                      }
                                      list2.Clear();
                                      list.Clear();
                                      list = null;
                                      list2 = null;
                                  }
                                  this.CheckMem(ref iter);
                                  oldElement = null;
                                  newElement = null;
                              }
                          }
                          // Runs backwards so RemoveAt(i) does not shift elements that are still
                          // to be visited. Each kept detail's num ends up as its final index,
                          // because index is stepped back after each removal.
                          for (int i = changes.changes.Count - 1; i >= 0; i--)
                          {
                              cancellationToken = this._cancellationToken;
                              cancellationToken.ThrowIfCancellationRequested();
                              CRVMChangeElem elem4 = changes.changes[i] as CRVMChangeElem;
                              int index = 0;
                              while (index <= (elem4.arrDetails.Count - 1))
                              {
                                  CRVMChangeDetails details = (CRVMChangeDetails) elem4.arrDetails[index];
                                  details.num = index;
                                  // A detail is dropped when a later detail in the same element is
                                  // identical, or when it is a MembershipDstRecord detail whose
                                  // old value is the path of a collected-object change.
                                  if (this.checkDuplicate(details, elem4.arrDetails, index) || deletedDependentObjChanges.Any<CRVMChangeElem>(x => (x != null) && details.strPropNameVMWare.EndsWith("MembershipDstRecord") && (details.strOldVal == x.strObjectPath)))
                                  {
                                      elem4.arrDetails.RemoveAt(index);
                                      index--;
                                  }
                                  index++;
                              }
                              // Only modifications with nothing left are removed. Adds and removes
                              // stay even when they have no details.
                              if ((elem4.ctChangeType == ChangeType.ctModify) && (elem4.arrDetails.Count == 0))
                              {
                                  changes.changes.RemoveAt(i);
                                  removed++;
                              }
                          }
                          // Logs the final change count, the CompareTo duplicate counter, the
                          // modifications pruned above and the changes AddChange rejected, in that
                          // order.
                          Trace.TraceInformation(string.Format("Sorted and compared {0} objects state changes with {1} omitted changes from CRVM and {2} unchanged objects that one starts with {3} ", new object[] { changes.changes.Count, collectedDuplicates, removed, otherUnchanged }));
                          return changes;
                      }
                  }
              }
              catch (Exception exception)
              {
                  Trace.TraceWarning(string.Format("Failed to compare {0} configuration versions. Reason: {1}", fname1, exception));
                  // Deletes the files beside fname1 whose names start with its file name and end
                  // in ".sorted". A failed delete is only logged, so the original exception is
                  // still rethrown.
                  foreach (string str3 in Directory.GetFiles(Path.GetDirectoryName(fname1), Path.GetFileName(fname1) + "*.sorted"))
                  {
                      try
                      {
                          File.Delete(str3);
                      }
                      catch (Exception exception2)
                      {
                          Trace.TraceWarning("Failed to remove " + str3 + ". Reason: " + exception2.Message);
                      }
                  }
                  throw;
              }
              finally
              {
                  // The decompressed copies are deleted on success and on failure alike. Deletion
                  // errors are swallowed so they cannot replace the result or the exception in
                  // flight.
                  try
                  {
                      if (file1 != null)
                      {
                          File.Delete(file1);
                      }
                  }
                  catch
                  {
                  }
                  try
                  {
                      if (file2 != null)
                      {
                          File.Delete(file2);
                      }
                  }
                  catch
                  {
                  }
              }
          }
          // Reached only when a file name was null or empty: the result has conf_info but no
          // changes.
          return changes;
      }

      /// <summary>
      /// On the first sighting of an id, the change and its object are stored and null is returned,
      /// so the caller adds the change to the list. On the second sighting, the stored element
      /// already in changes.changes is rewritten in place and the stored object is returned. The
      /// entry is not removed after a match.
      /// </summary>
      private CRVMObject TryCollect(CRVMObject oldObj, CRVMChangeElem change, Dictionary<string, (CRVMObject, CRVMChangeElem)> collected, List<CRVMChangeElem> deletedDependentObjChanges, CRVMChanges changes)
      {
          // only do this in case one element was added and one removed
          if ((collected != null) && (change.strObjectType != "MembershipDstRecord") && !change.strObjectGuid.StartsWith("NtdsDsaCn=NTDS Settings") && (change.strObjectType != "Server"))
          {
              // Ids from GetId decide which add and which remove count as the same object seen at
              // two paths.
              var id = change.GetId();
              (CRVMObject, CRVMChangeElem) _collected;
              // if not in collected, save, return null
              if (collected.TryGetValue(id, out _collected))
              {
                  var elemToChange = _collected.Item2;
                  elemToChange.ctChangeType = ChangeType.ctCollectedObject;
                  // The single detail holds the added path as the new value and the removed path
                  // as the old value. A remove of path A followed by an add of path B gives old =
                  // A, new = B.
                  elemToChange.arrDetails = new ArrayList() { new CRVMChangeDetails() { strPropNameVMWare = "collectedobject", strPropName = "collectedobject", strNewVal = change.ctChangeType == ChangeType.ctAdd ? change.strObjectPath : elemToChange.strObjectPath, strOldVal = change.ctChangeType == ChangeType.ctRemove ? change.strObjectPath : elemToChange.strObjectPath } };
                  // The merged element takes its guid from the added side and its path from the
                  // removed side.
                  if (change.ctChangeType == ChangeType.ctAdd)
                  {
                      elemToChange.strObjectGuid = change.strObjectGuid;
                  }
                  if (change.ctChangeType == ChangeType.ctRemove)
                  {
                      elemToChange.strObjectPath = change.strObjectPath;
                  }

                  deletedDependentObjChanges.Add(elemToChange);
                  // remove them from being added/deleted, add them as modified.
                  changes.added -= 1;
                  changes.removed -= 1;
                  changes.modified += 1;
                  return _collected.Item1;
              }
              else collected[id] = (oldObj, change);
          }
          return null;
      }

      /// <summary>
      /// Looks for the one "flags" detail, matched case-insensitively, whose old and new values are
      /// both non-null and different. SingleOrDefault throws if two such details exist. The detail
      /// is moved out of change and returned inside a ctReverted element, or null comes back when
      /// there is none.
      /// </summary>
      private CRVMChangeElem CheckFlags(CRVMChangeElem change)
      {
          CRVMChangeElem reverted = null;
          var flags = change.arrDetails.OfType<CRVMChangeDetails>().SingleOrDefault(x => x.strPropName.Equals("flags", StringComparison.OrdinalIgnoreCase) && (x.strOldVal != x.strNewVal) && (x.strOldVal != null) && (x.strNewVal != null));
          if (flags != null)
          {
              change.arrDetails.Remove(flags);
              // if there is the only one prop to be changed, we have a problem: nothing changed actually
              // so assign Reverted.
              if (change.arrDetails.Count == 0)
              {
                  reverted = change;
                  reverted.ctChangeType = ChangeType.ctReverted;
              }
              // otherwise, report the flags change separately
              else
              {
                  // Other details remain, so a separate ctReverted element copies the identity and
                  // timing fields and carries only the flags detail. AddChange adds it to the list
                  // itself.
                  reverted = new CRVMChangeElem();
                  reverted.ctChangeType = ChangeType.ctReverted;
                  reverted.strObjectGuid = change.strObjectGuid;
                  reverted.strObjectPath = change.strObjectPath;
                  reverted.strObjectType = change.strObjectType;
                  reverted.when = change.when;
                  reverted.WhenChanged = change.WhenChanged;
                  reverted.who = change.who;
                  reverted.hWhoChanged = change.hWhoChanged;
              }
              reverted.arrDetails = new ArrayList() { flags };
              return reverted;
          }
              return null;
      }

      private void CheckServerProp(CRVMChangeElem change)
      {
          if (change.strObjectType != "MD_Server")
          {
              return;
          }
          var serverName = change.arrDetails.OfType<CRVMChangeDetails>().Where(x => x.strPropNameVMWare.Equals("ServerName;Class.props.Prop.Value", StringComparison.OrdinalIgnoreCase) && (x.strOldVal != x.strNewVal) && (x.strOldVal != null) && (x.strNewVal != null)).SingleOrDefault();
          if (serverName != null)
          {
              change.ctChangeType = ChangeType.ctCollectedObject;
          }
      }

      /// <summary>
      /// Only types listed in CrossReferencedObjects are recorded. conf_info[type] holds a
      /// guid-to-object dictionary, created on first use, and the first object stored for a guid is
      /// kept.
      /// </summary>
      private void AddPath(CRVMObject obj, CRVMChanges changes)
      {
          if ((obj != null) && (_crvmObjectHandler.CrossReferencedObjects.Contains(obj.m_strObjectType)))
          {
              var crossReferences = changes.conf_info[obj.m_strObjectType] as Dictionary<string, CRVMObject>;
              if (crossReferences == null)
              {
                  crossReferences = new Dictionary<string, CRVMObject>();
                  changes.conf_info[obj.m_strObjectType] = crossReferences;
              }
              if (!crossReferences.ContainsKey(obj.m_guid))
              {
                  crossReferences.Add(obj.m_guid, obj);
              }
          }
      }

      /// <summary>
      /// Returns true and updates the added, removed or modified counters when the change survives
      /// filtering and mapping. Rejections that the rules decide add one to unchangedCount, while a
      /// null change or null details returns false without counting. Cross references are recorded
      /// first, even for rejected changes.
      /// </summary>
      private bool AddChange(CRVMObject oldObj, CRVMObject newObject, CRVMChangeElem change, CRVMChanges changes, int minVersion, int maxVersion, HashSet<string> v1Objects, HashSet<string> v2Objects, ref int unchangedCount)
      {
          AddPath(oldObj, changes);
          AddPath(newObject, changes);
          if ((change != null) && (change.arrDetails != null))
          {
              if (!_crvmObjectHandler.ReportObject(change.strObjectType) || _crvmObjectHandler.OmitUpgrade(change.strObjectType, minVersion, maxVersion))
              {
                  unchangedCount++;
                  return false;
              }
              // if either one of the database is not containing this object class -
          // skipping it from export as might be not function because of necessary additional params
          if ((change.strObjectType == "MD_User") || (change.strObjectType == "MD_File") || (change.strObjectType == "MD_Folder") || (change.strObjectType == "Server"))
          {
              // For these four types, a snapshot whose header lists audited classes must include
              // the type in both snapshots, otherwise the change is dropped.
              if (((v1Objects != null) && !v1Objects.Contains(change.strObjectType)) || ((v2Objects != null) && !v2Objects.Contains(change.strObjectType)))
              {
                  unchangedCount++;
                  return false;
              }
              // Once the check above has passed, this drops an add when the old snapshot had no
              // audited-class list, and a remove when the new snapshot had none.
              if ((oldObj == null) &&((v1Objects == null || !v1Objects.Contains(change.strObjectType))) || (newObject == null) && ((v2Objects == null || !v2Objects.Contains(change.strObjectType))))
              {
                  unchangedCount++;
                  return false;
              }
          }
              // Walks details backwards so removing one keeps the remaining indices valid. Details
              // are dropped when their property is not reported (adds) or its upgrade is omitted
              // for the version range (modifications), or when the raw values count as equal.
              for (int i = change.arrDetails.Count - 1; i >= 0; i--)
              {
                  CRVMChangeDetails details = (CRVMChangeDetails) change.arrDetails[i];
                  string item = change.strObjectType + "$" + details.strPropName;
                  if (((change.ctChangeType == ChangeType.ctAdd) && !_crvmObjectHandler.ReportProperty(item, true)) || ((change.ctChangeType == ChangeType.ctModify) && _crvmObjectHandler.OmitUpgrade(item, minVersion, maxVersion)))
                  {
                      change.arrDetails.RemoveAt(i);
                      _crvmObjectHandler.checkDetail2Keep(change, details, item, true);
                  }
                  else if ((change.ctChangeType != ChangeType.ctAdd) && this.filterOutEqual(details.strOldVal, details.strNewVal))
                  {
                      change.arrDetails.RemoveAt(i);
                  }
                  else
                  {
                      _crvmObjectHandler.checkDetail2Keep(change, details, item, false);
                      // Values are mapped only for the side that has an object. With no old
                      // object, the old value becomes null, and the same holds for the new value.
                      details.strOldVal = ((oldObj == null) || (details.strOldVal == null)) ? null : _crvmObjectHandler.MapPropertyValueAndStripUnmapped(oldObj, item + "$" + details.strOldVal, details.strOldVal, changes.conf_info);
                      details.strNewVal = ((newObject != null) && (details.strNewVal != null)) ? _crvmObjectHandler.MapPropertyValueAndStripUnmapped(newObject, item + "$" + details.strNewVal, details.strNewVal, changes.conf_info) : null;
                      // Mapping can make two raw values compare as equal, for example both mapping
                      // to empty, so equality is checked again after mapping.
                      if ((change.ctChangeType != ChangeType.ctAdd) && this.filterOutEqual(details.strOldVal, details.strNewVal))
                      {
                          change.arrDetails.RemoveAt(i);
                      }
                      else
                      {
                          // The raw property name is kept in strPropNameVMWare. Later steps
                          // (dependency filtering, FixPath, the MembershipDstRecord check) match
                          // on it, while strPropName gets the mapped display name.
                          details.strPropNameVMWare = details.strPropName;
                          string propType = details.strPropType = _crvmObjectHandler.MapPropertyType(item);
                          // The object that holds a value is passed first: when the old value is
                          // empty, the new object leads the array.
                          details.strPropName = _crvmObjectHandler.MapPropertyName(string.IsNullOrEmpty(details.strOldVal) ? new CRVMObject[] { newObject, oldObj } : new CRVMObject[] { oldObj, newObject }, item) ?? details.strPropName;
                          this.ProcessMixedProperty(details);
                          // An add keeps only properties with a non-empty mapped value, and copies
                          // that value into the old value as well.
                          if (change.ctChangeType == ChangeType.ctAdd)
                          {
                              details.bOldEmpty = false;
                              if (string.IsNullOrEmpty(details.strNewVal))
                              {
                                  change.arrDetails.RemoveAt(i);
                              }
                              else
                              {
                                  details.strOldVal = details.strNewVal;
                              }
                          }
                      }
                  }
              }
              // Drops any detail whose raw name contains, or is contained in, one of the dependent
              // property names HideProps recorded for this guid.
              var removedOrAddedDependentProperties = _Dependencies[change.strObjectGuid] as List<string>;
              if (removedOrAddedDependentProperties != null)
              {
                  for (int j = change.arrDetails.Count; j > 0; j--)
                  {
                      bool isFound = false;
                      CRVMChangeDetails detail = ((CRVMChangeDetails) change.arrDetails[j - 1]);
                      foreach (var removedOrAddedDependentProperty in removedOrAddedDependentProperties)
                      {
                          if ((detail.strPropNameVMWare.Contains(removedOrAddedDependentProperty)) || (removedOrAddedDependentProperty.Contains(detail.strPropNameVMWare)))
                          {
                              isFound = true;
                          }
                      }
                      if (isFound)
                      {
                          change.arrDetails.RemoveAt(j - 1);
                      }
                  }
              }

              _crvmObjectHandler.MergeProperties(oldObj, newObject, change, changes.conf_info);

              if ((change.ctChangeType == ChangeType.ctModify) && (change.arrDetails.Count == 0))
              {
                  unchangedCount++;
                  return false;
              }

              // A separate reverted element for a flags-only change is added and counted here.
              // When change itself became ctReverted, the switch below counts it.
              var flag = CheckFlags(change);
              if ((flag != null) && (flag != change))
              {
                  changes.changes.Add(flag);
                  changes.modified++;
              }

              // bug#221268 paths contains \\ at the begining, LC will handle it
              if ((change.strObjectType == "MD_File") || (change.strObjectType == "MD_Folder"))
              {
                  FixPath(ref change.strObjectPath);
                  for (int j = 0; j < change.arrDetails.Count; j++)
                  {
                      CRVMChangeDetails detail2 = (CRVMChangeDetails) change.arrDetails[j];
                      if (detail2.strPropNameVMWare.StartsWith("MD_FileSecurity") || detail2.strPropNameVMWare.StartsWith("MD_FolderHistory"))
                      {
                          FixPath(ref detail2.strOldVal);
                          FixPath(ref detail2.strNewVal);
                      }
                  }
              }
              // Reverted, modified and collected changes all add to modified. Any other change
              // type is accepted without being counted.
              switch (change.ctChangeType)
              {
                  case ChangeType.ctRemove:
                      changes.removed++;
                      break;

                  case ChangeType.ctAdd:
                      changes.added++;
                      break;

                  case ChangeType.ctReverted:
                  case ChangeType.ctModify:
                  case ChangeType.ctCollectedObject:
                      changes.modified++;
                      break;

                  default:
                      break;
              }
              return true;
          }
          return false;
      }

      /// <summary>
      /// Doubled backslashes are collapsed and slashes turned into backslashes. Then a "\?\" prefix
      /// is removed, or any leading backslashes are trimmed. For example, "\\server\share" becomes
      /// "server\share" and "\\?\C:\x" becomes "C:\x".
      /// </summary>
      private void FixPath(ref string path)
      {
          if (string.IsNullOrEmpty(path))
          {
              return;
          }
          path = path.Replace("\\\\", "\\").Replace("/", "\\");
          if (path.StartsWith("\\?\\"))
          {
              path = path.Substring("\\?\\".Length);
          }
          else
          {
              path = path.TrimStart(new char[] { '\\' });
          }
      }

      /// <summary>
      /// Writes only the first entry of the archive to "Decompressed" plus the source file name in
      /// the same folder, overwriting any existing file, and copies it with a 64 KiB buffer. The
      /// caller owns the returned file and deletes it.
      /// </summary>
      private string DecompressFile(string fileName)
      {
          FileStream stream2;
          string destinationFileName = Path.Combine(Path.GetDirectoryName(fileName), "Decompressed" + Path.GetFileName(fileName));
          using (Ellavan.Common.Compression.ZipArchiveStream stream = new Ellavan.Common.Compression.ZipArchiveStream(fileName, Ellavan.Common.Compression.CompressionMode.Decompress, true))
          {
              using (FileStream stream3 = new FileStream(destinationFileName, FileMode.Create))
              {
                  stream2 = stream3;
                  stream.GetNextEntry();
                  Ellavan.Common.Compression.ZipStreamUtils.Copy(stream, stream2, new byte[0x10000]);
              }
          }
          return destinationFileName;
      }
    /// <summary>
    /// True when any later detail has the same name, old value, new value and type, so in a run of
    /// identical details only the last one survives the final pass. The last index has nothing
    /// after it and returns false.
    /// </summary>
    private bool checkDuplicate(CRVMChangeDetails prop, ArrayList details, int currentIndex)
      {
          CRVMChangeDetails detailsArray;
          if (currentIndex == details.Count - 1)
          {
              return false;
          }
          for (int index = currentIndex + 1; index <= (details.Count - 1); index++)
          {
              detailsArray = (CRVMChangeDetails) details[index];
              if (prop.strPropName != detailsArray.strPropName)
              {
                  continue;
              }
              if ((((prop.strOldVal != detailsArray.strOldVal) || (prop.strNewVal != detailsArray.strNewVal)) || (prop.strPropType != detailsArray.strPropType)))
              {
                  continue;
              }
              return true;
          }
              return false;
      }

      /// <summary>
      /// A name of the form "A;B" with a non-empty B becomes "A", and the first occurrence of B is
      /// cut out of both non-empty values. Name "Value;Prefix:" with old value "Prefix:1" gives
      /// name "Value" and old value "1". Any parts after the second are ignored.
      /// </summary>
      private void ProcessMixedProperty(CRVMChangeDetails prop)
      {
          var strings = prop.strPropName.Split(';');
          if (strings.Length >= 2)
          {
              if (!string.IsNullOrEmpty(strings[1]))
              {
                  prop.strPropName = strings[0];

                  var lineToRemove = strings[1];
                  if (!string.IsNullOrEmpty(prop.strOldVal))
                  {
                      var indexOf = prop.strOldVal.IndexOf(lineToRemove);
                      prop.strOldVal = prop.strOldVal.Remove(indexOf, lineToRemove.Length);
                  }
                  if (!string.IsNullOrEmpty(prop.strNewVal))
                  {
                      var indexOf = prop.strNewVal.IndexOf(lineToRemove);
                      prop.strNewVal = prop.strNewVal.Remove(indexOf, lineToRemove.Length);
                  }
              }
          }
      }

      /// <summary>
      /// Treats two values as equal only when both are null or empty, or when one is empty and the
      /// other parses as the integer 0. ("", "0") and (null, "00") return true, while two equal
      /// non-empty values such as ("1", "1") return false.
      /// </summary>
      private bool filterOutEqual(string s1, string s2)
      {
          int zero = 0;
          if (string.IsNullOrEmpty(s1))
          {
              if (string.IsNullOrEmpty(s2) || int.TryParse(s2, out zero) && (zero == 0))
                  return true;

          }
          zero = 0;
          if (string.IsNullOrEmpty(s2))
          {
              if (string.IsNullOrEmpty(s1) || int.TryParse(s1, out zero) && (zero == 0))
                  return true;
          }
          return false;

      }

      /// <summary>
      /// For each property and each DependentProps rule whose property name overlaps the key as a
      /// substring in either direction, a case-insensitive match of the value records the rule's
      /// DependentProp once. A non-empty list replaces the entry for this guid, and an empty list
      /// leaves any earlier entry in place.
      /// </summary>
      public void HideProps(CRVMObject obj)
      {
          var props = obj.m_arrProps;
          List<string> dependentProtected = new List<string>();
          foreach (DictionaryEntry entry in props)
          {
              foreach (var dependentProp in _crvmObjectHandler.DependentProps)
              {
                  if (entry.Key.ToString().Contains(dependentProp.Property) || (dependentProp.Property.Contains(entry.Key.ToString())))
                  {
                      if (((CRVMProp)entry.Value).m_value != null && ((CRVMProp)entry.Value).m_value.ToLower() == dependentProp.Value.ToLower() && (!dependentProtected.Contains(dependentProp.DependentProp)))
                      {
                          dependentProtected.Add(dependentProp.DependentProp);
                      }
                  }
              }
          }
          if (dependentProtected.Count > 0)
              _Dependencies[obj.m_guid] = dependentProtected;
      }

      /// <summary>
      /// Skips empty lines and meta-info lines, and returns the first object line, or null at end
      /// of stream. Version is read only on the first pass while it is still 0. Target and audited
      /// classes are filled by the first meta line that yields them. pos advances only for meta
      /// lines consumed.
      /// </summary>
      private static string ReadElem(StreamReader reader, int eolSize, ref long pos, ref string target, ref HashSet<string> auditedObjects, ref int version, bool isFirst)
      {
          string str;
          while (true)
          {
              str = reader.ReadLine();
              if (str == null)
              {
                  break;
              }
              if (str == string.Empty)
              {
                  continue;
              }
              // TrimStart with an empty array trims leading white space, so an indented meta line
              // is still recognized.
              if (!str.TrimStart(new char[0]).StartsWith(SnapshotHelper.GetMetaInfoPrefix()))
              {
                  break;
              }
              // detecting version of the file
              if (isFirst && version == 0)
                  version = SnapshotHelper.GetVersionNumber(str);
              if (target == null)
              {
                  target = SnapshotHelper.GetTarget(str);
              }
              if (auditedObjects == null)
              {
                  auditedObjects = SnapshotHelper.GeAuditObjects(str);
              }
              pos += (str.Length + 2) * eolSize;
          }
          return str;
      }

      /// <summary>
      /// Records the new object's dependent properties, then compares. When a difference is found,
      /// array properties of both objects are rearranged for a second comparison and then restored,
      /// so the reported difference uses the rearranged order. A null difference is rejected by
      /// AddChange without being counted.
      /// </summary>
      private void ComparePair(CRVMObject oldElement, CRVMObject newElement, CRVMChanges changes, int minVersion, int maxVersion, HashSet<string> v1Objects, HashSet<string> v2Objects, ref int collectedDuplicates, ref int unchangedCount)
      {
          HideProps(newElement);
          var difference = oldElement.CompareTo(newElement, this._crvmObjectHandler, ref collectedDuplicates);
          if(difference != null) {
              _crvmObjectHandler.ReArrangeArrayProperties(new CRVMObject[] { oldElement, newElement });
              difference = oldElement.CompareTo(newElement, this._crvmObjectHandler);
              _crvmObjectHandler.DeArrangeArrayProperties(new CRVMObject[] { oldElement, newElement });
          }
              if (this.AddChange(oldElement, newElement, difference, changes, minVersion, maxVersion, v1Objects, v2Objects, ref unchangedCount))
          {
              changes.changes.Add(difference);
          }

      }
  }
}
