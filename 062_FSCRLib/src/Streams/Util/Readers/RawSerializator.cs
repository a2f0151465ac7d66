/*
 * Deserializes one FSObjects graph per ReadFromStream call and returns all of its events as a
 * list, using the second deserialization binder.
 */
using PrivaLio.DataBase.FS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FSCRLib.Streams.Util.Readers
{
  internal class RawSerializator : IBinarySerializer<FSCRLib.DatabaseManagement.NG.FsEvent>, IBinaryProvider<FSCRLib.DatabaseManagement.NG.FsEvent>
  {
    private FSCRLib.DatabaseManagement.PrivaLioDeserializationBinder2 _binder = new FSCRLib.DatabaseManagement.PrivaLioDeserializationBinder2();
    private BinaryFormatter _formatter = new BinaryFormatter();

    public RawSerializator()
    {
      this._formatter.Binder = (SerializationBinder) this._binder;
    }

    public IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent> ReadFromStream(Stream stm)
    {
      List<FSCRLib.DatabaseManagement.NG.FsEvent> nfsEventList = new List<FSCRLib.DatabaseManagement.NG.FsEvent>();
      FSObjects fsObjects = (FSObjects) null;
      try
      {
        // The cast throws InvalidCastException if the stream holds any object other than
        // FSObjects.
        fsObjects = (FSObjects) this._formatter.Deserialize(stm);
      }
      catch (SerializationException)
      {
        // On a SerializationException the chunk yields an empty result instead of an error.
        return FSCRLib.Streams.Util.Filters.AlteringHelper.GetEmptyResult<FSCRLib.DatabaseManagement.NG.FsEvent>();
      }
      // Changes are added before accesses, so within one chunk every change event comes before
      // every access event; each one goes through the two-step conversion in RawChangeReader.
      foreach (FSChangeElem fscChange in fsObjects.fso_changes)
        nfsEventList.Add(RawChangeReader.ConvertToV2(RawChangeReader.ConvertFsce(fscChange)));
      foreach (FSAccessElem fsAccess in fsObjects.fso_access)
        nfsEventList.Add(RawChangeReader.ConvertToV2(RawChangeReader.ConvertFsae(fsAccess)));
      return (IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent>) nfsEventList;
    }

    public byte[] ToByteArray(FSCRLib.DatabaseManagement.NG.FsEvent val)
    {
      // ToByteArray always throws, so writing is not supported.
      throw new NotSupportedException();
    }
  }
}
