/*
 * Reads raw change files into FsEvent items and holds the static conversions the serializers
 * share. The constructors give FileReader a RawSerializator, which deserializes stored object
 * graphs of PrivaLio.DataBase.FS types. ConvertFsce or ConvertFsae first copies those into the
 * FSCRLib.DatabaseManagement types, and ConvertToV2 then turns them into FsEvent.
 * FsObjSerializator and FsObjSerializator2 call ConvertToV2 directly, because their objects
 * already are FSCRLib.DatabaseManagement types.
 */
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using PrivaLio.DataBase.FS;
using System;
using System.Collections;
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Readers
{
  public class RawChangeReader : FileReader<FSCRLib.DatabaseManagement.NG.FsEvent>
  {
    private List<string> _fileList = new List<string>();

    /// <summary>
    /// Enumerating this reader yields, file by file, the events of each stored chunk as
    /// RawSerializator produces them.
    /// </summary>
    public RawChangeReader(string fileName) : base(fileName, (IBinarySerializer<FSCRLib.DatabaseManagement.NG.FsEvent>) new RawSerializator())
    {
      this._fileList.Add(fileName);
    }

    public RawChangeReader(ICollection<string> fileList) : base(fileList, (IBinarySerializer<FSCRLib.DatabaseManagement.NG.FsEvent>) new RawSerializator())
    {
      this._fileList.AddRange((IEnumerable<string>) fileList);
    }

    /// <summary>
    /// Builds a new FsEvent from a change element; null input throws ArgumentNullException.
    /// </summary>
    public static FSCRLib.DatabaseManagement.NG.FsEvent ConvertToV2(FSCRLib.DatabaseManagement.FSChangeElem fsce)
    {
      if (fsce == null)
        throw new ArgumentNullException(nameof (fsce));
      FSCRLib.DatabaseManagement.NG.FsEvent eventV2 = new FSCRLib.DatabaseManagement.NG.FsEvent();
      // The change type is converted by numeric value, so the two enumerations must keep matching
      // values; ConvertToFailed then remaps failures.
      eventV2.ChangeType = (FSCRLib.DatabaseManagement.NG.ChangeType) fsce.ctChangeType;
      if (fsce.ctEventType == FSCRLib.DatabaseManagement.EventType.etFailure)
        eventV2.ChangeType = FSCRLib.DatabaseManagement.NG.FsEvent.ConvertToFailed(eventV2.ChangeType);
      eventV2.ObjectPath = fsce.strObjectPath;
      eventV2.ObjectPathLocal = fsce.strObjectPath_Local;
      eventV2.ObjectType = fsce.strObjectType;
      // Each entry of hWhoChanged has the user as key and a DateTime as value; the value is cast
      // to DateTime, so any other value type throws InvalidCastException.
      foreach (DictionaryEntry dictionaryEntry in (IEnumerable) fsce.hWhoChanged)
        eventV2.WhoData.Add(new FSCRLib.DatabaseManagement.NG.WhoData(dictionaryEntry.Key.ToString(), (DateTime) dictionaryEntry.Value, (string) null));
      // Details are copied field by field; fields not mapped here, such as bDeleted or the empty
      // flags, are left out of the FsEvent.
      foreach (FSCRLib.DatabaseManagement.FSChangeDetails arrDetail in fsce.arrDetails)
      {
        FSCRLib.DatabaseManagement.NG.FsDetail fsDetail = new FSCRLib.DatabaseManagement.NG.FsDetail();
        fsDetail.PropName = arrDetail.strPropName;
        fsDetail.NewVal = arrDetail.strNewVal;
        fsDetail.OldVal = arrDetail.strOldVal;
        fsDetail.IsMulti = arrDetail.bMulti;
        eventV2.Details.Add(fsDetail);
      }
      return eventV2;
    }

    public static FSCRLib.DatabaseManagement.NG.FsEvent ConvertToV2(FSCRLib.DatabaseManagement.FSAccessElem fsae)
    {
      if (fsae == null)
        throw new ArgumentNullException(nameof (fsae));
      FSCRLib.DatabaseManagement.NG.FsEvent eventV2 = new FSCRLib.DatabaseManagement.NG.FsEvent();
      // Access elements always map to Read, or to its failed form when the event type is
      // etFailure.
      eventV2.ChangeType = FSCRLib.DatabaseManagement.NG.ChangeType.Read;
      if (fsae.etEventType == FSCRLib.DatabaseManagement.EventType.etFailure)
        eventV2.ChangeType = FSCRLib.DatabaseManagement.NG.FsEvent.ConvertToFailed(eventV2.ChangeType);
      eventV2.ObjectPath = fsae.strObjectPath;
      eventV2.ObjectPathLocal = fsae.strObjectPath_Local;
      eventV2.ObjectType = fsae.strObjectType;
      // Unlike change elements, hWhenChanged is keyed by DateTime with the user as value, so key
      // and value swap roles when WhoData is built.
      foreach (DictionaryEntry dictionaryEntry in (IEnumerable) fsae.hWhenChanged)
        eventV2.WhoData.Add(new FSCRLib.DatabaseManagement.NG.WhoData(dictionaryEntry.Value.ToString(), (DateTime) dictionaryEntry.Key, (string) null));
      foreach (FSCRLib.DatabaseManagement.FSChangeDetails arrDetail in fsae.arrDetails)
      {
        FSCRLib.DatabaseManagement.NG.FsDetail fsDetail = new FSCRLib.DatabaseManagement.NG.FsDetail();
        fsDetail.PropName = arrDetail.strPropName;
        fsDetail.NewVal = arrDetail.strNewVal;
        fsDetail.OldVal = arrDetail.strOldVal;
        fsDetail.IsMulti = arrDetail.bMulti;
        eventV2.Details.Add(fsDetail);
      }
      return eventV2;
    }

    /// <summary>
    /// Copies an old-namespace change element into the FSCRLib.DatabaseManagement type; both enums
    /// are cast by numeric value, and the details go through ConvertFsceDetails.
    /// </summary>
    public static FSCRLib.DatabaseManagement.FSChangeElem ConvertFsce(FSChangeElem oldFsce)
    {
      if (oldFsce == null)
        throw new ArgumentNullException(nameof (oldFsce));
      return new FSCRLib.DatabaseManagement.FSChangeElem()
      {
        arrDetails = RawChangeReader.ConvertFsceDetails((ArrayList) oldFsce.arrDetails),
        ctChangeType = (FSCRLib.DatabaseManagement.ChangeType) oldFsce.ctChangeType,
        ctEventType = (FSCRLib.DatabaseManagement.EventType) oldFsce.ctEventType,
        DateCreated = oldFsce.DateCreated,
        hWhoChanged = oldFsce.hWhoChanged,
        SecurityDescriptor = oldFsce.SecurityDescriptor,
        strObjectGuid = oldFsce.strObjectGuid,
        strObjectPath = oldFsce.strObjectPath,
        strObjectPath_Local = oldFsce.strObjectPath_Local,
        strObjectType = oldFsce.strObjectType,
        when = oldFsce.when,
        WhenChanged = oldFsce.WhenChanged,
        ww_timespamp = oldFsce.ww_timespamp
      };
    }

    /// <summary>
    /// Does the same copy for access elements; countEvents and WhoChanged are carried over although
    /// ConvertToV2 does not read them.
    /// </summary>
    public static FSCRLib.DatabaseManagement.FSAccessElem ConvertFsae(FSAccessElem oldFsae)
    {
      if (oldFsae == null)
        throw new ArgumentNullException(nameof (oldFsae));
      return new FSCRLib.DatabaseManagement.FSAccessElem()
      {
        arrDetails = RawChangeReader.ConvertFsceDetails((ArrayList) oldFsae.arrDetails),
        countEvents = oldFsae.countEvents,
        etEventType = (FSCRLib.DatabaseManagement.EventType) oldFsae.etEventType,
        hWhenChanged = oldFsae.hWhenChanged,
        strObjectGuid = oldFsae.strObjectGuid,
        strObjectPath = oldFsae.strObjectPath,
        strObjectPath_Local = oldFsae.strObjectPath_Local,
        strObjectType = oldFsae.strObjectType,
        WhoChanged = oldFsae.WhoChanged
      };
    }

    /// <summary>
    /// Rebuilds the detail list item by item as FSCRLib.DatabaseManagement.FSChangeDetails. The
    /// typed foreach casts each item, so an item of another type throws InvalidCastException, and a
    /// null list throws ArgumentNullException.
    /// </summary>
    private static ArrayList ConvertFsceDetails(ArrayList arrDetails)
    {
      if (arrDetails == null)
        throw new ArgumentNullException(nameof (arrDetails));
      ArrayList arrayList = new ArrayList();
      foreach (FSChangeDetails arrDetail in arrDetails)
      {
        FSCRLib.DatabaseManagement.FSChangeDetails fsChangeDetails = new FSCRLib.DatabaseManagement.FSChangeDetails();
        fsChangeDetails.bDeleted = arrDetail.bDeleted;
        fsChangeDetails.bMulti = arrDetail.bMulti;
        fsChangeDetails.bNewEmpty = arrDetail.bNewEmpty;
        fsChangeDetails.bOldEmpty = arrDetail.bOldEmpty;
        fsChangeDetails.strNewVal = arrDetail.strNewVal;
        fsChangeDetails.strOldVal = arrDetail.strOldVal;
        fsChangeDetails.strOldVal_Full = arrDetail.strOldVal_Full;
        fsChangeDetails.strPropName = arrDetail.strPropName;
        fsChangeDetails.when = arrDetail.when;
        fsChangeDetails.WhenChanged = arrDetail.WhenChanged;
        fsChangeDetails.who = arrDetail.who;
        arrayList.Add((object) fsChangeDetails);
      }
      return arrayList;
    }
  }
}
