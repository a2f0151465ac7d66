/*
 * Offers a conveyer-based alternative to FsObjSerializator: GetInputConveyer wraps a stream, and
 * each Read deserializes the next object and converts it to an FsEvent. The conveyer owns the
 * stream it receives and disposes it along with itself. ToByteArray always throws, so writing is
 * not supported.
 */
using FSCRLib.Streams.Util;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FSCRLib.Streams.Util.Readers
{
  internal class FsObjSerializator2 : IBinarySerializer2<FSCRLib.DatabaseManagement.NG.FsEvent>, IBinaryProvider<FSCRLib.DatabaseManagement.NG.FsEvent>
  {
    public IDisposableInputConveyer<FSCRLib.DatabaseManagement.NG.FsEvent> GetInputConveyer(Stream stm)
    {
      return (IDisposableInputConveyer<FSCRLib.DatabaseManagement.NG.FsEvent>) new FsObjSerializator2.DeserializeConveyer(stm);
    }

    public byte[] ToByteArray(FSCRLib.DatabaseManagement.NG.FsEvent val)
    {
      throw new NotSupportedException();
    }

    private sealed class DeserializeConveyer : DisposableInputConveyer<FSCRLib.DatabaseManagement.NG.FsEvent>
    {
      private Stream _stream;
      /// <summary>
      /// Each conveyer has its own formatter and binder, so separate conveyers share no formatter
      /// state.
      /// </summary>
      private BinaryFormatter _formatter = new BinaryFormatter();

      public DeserializeConveyer(Stream serializer)
      {
        this._stream = serializer;
        this._formatter.Binder = (SerializationBinder) new FSCRLib.DatabaseManagement.PrivaLioDeserializationBinder();
      }

      public override FSCRLib.DatabaseManagement.NG.FsEvent Read()
      {
        object obj = (object) null;
        try
        {
          obj = this._formatter.Deserialize(this._stream);
        }
        catch (SerializationException)
        {
          // A SerializationException is turned into a null result rather than an exception.
          return (FSCRLib.DatabaseManagement.NG.FsEvent) null;
        }
        switch (obj)
        {
          case FSCRLib.DatabaseManagement.FSAccessElem _:
            return RawChangeReader.ConvertToV2(obj as FSCRLib.DatabaseManagement.FSAccessElem);
          case FSCRLib.DatabaseManagement.FSChangeElem _:
            return RawChangeReader.ConvertToV2(obj as FSCRLib.DatabaseManagement.FSChangeElem);
          default:
            // Objects other than access or change elements throw an ArgumentOutOfRangeException
            // naming their type.
            throw new ArgumentOutOfRangeException("Deserializer", (object) obj.GetType(), (string) null);
        }
      }

      protected override void Dispose(bool disposing)
      {
        if (!disposing || this._stream == null)
          return;
        // Disposing closes the stream that was passed to GetInputConveyer, so callers must not use
        // that stream afterwards.
        this._stream.Dispose();
      }
    }
  }
}
