/*
 * Deserializes one stored object per ReadFromStream call and turns it into FsEvent items,
 * accepting both access and change elements through a shared BinaryFormatter whose binder is set
 * at construction.
 */
using FSCRLib.Streams.Util.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FSCRLib.Streams.Util.Readers
{
  internal class FsObjSerializator : IBinarySerializer<FSCRLib.DatabaseManagement.NG.FsEvent>, IBinaryProvider<FSCRLib.DatabaseManagement.NG.FsEvent>
  {
    private FSCRLib.DatabaseManagement.PrivaLioDeserializationBinder _binder = new FSCRLib.DatabaseManagement.PrivaLioDeserializationBinder();
    private BinaryFormatter _formatter = new BinaryFormatter();

    public FsObjSerializator()
    {
      // The binder has to be attached before the first Deserialize, so the constructor sets it
      // once and every call reuses the same formatter.
      this._formatter.Binder = (SerializationBinder) this._binder;
    }

    public IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent> ReadFromStream(Stream stm)
    {
      object obj = (object) null;
      try
      {
        obj = this._formatter.Deserialize(stm);
      }
      catch (SerializationException)
      {
        // A SerializationException is swallowed and yields an empty sequence, so a caller such as
        // FileReader sees no items for that chunk instead of an error.
        return (IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent>) AlteringHelper.GetEmptyResult<FSCRLib.DatabaseManagement.NG.FsEvent>();
      }
      switch (obj)
      {
        case FSCRLib.DatabaseManagement.FSAccessElem _:
          return (IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent>) AlteringHelper.GetTrivialResult<FSCRLib.DatabaseManagement.NG.FsEvent>(RawChangeReader.ConvertToV2(obj as FSCRLib.DatabaseManagement.FSAccessElem));
        case FSCRLib.DatabaseManagement.FSChangeElem _:
          return (IEnumerable<FSCRLib.DatabaseManagement.NG.FsEvent>) AlteringHelper.GetTrivialResult<FSCRLib.DatabaseManagement.NG.FsEvent>(RawChangeReader.ConvertToV2(obj as FSCRLib.DatabaseManagement.FSChangeElem));
        default:
          // Any other deserialized type is rejected with an ArgumentOutOfRangeException that
          // carries the actual type.
          throw new ArgumentOutOfRangeException("Deserializer", (object) obj.GetType(), (string) null);
      }
    }

    public byte[] ToByteArray(FSCRLib.DatabaseManagement.NG.FsEvent val)
    {
      throw new NotSupportedException();
    }
  }
}
