/*
 * Provides conveyers that read T from one entry of a zip file through an IBinarySerializer2<T>.
 * Each CreateInput call returns a new conveyer that opens nothing until its first Read. On that
 * first Read, init opens the archive, walks to the requested entry and gets the serializer's
 * conveyer over the decompressing stream. Later reads go straight to that conveyer. Disposing
 * releases the inner conveyer and the archive file.
 */
using Ellavan.Common.Compression;
using System;
using System.IO;

namespace FSCRLib.Streams.Util.Readers
{
  public class ZipEntryReader2<T> : IInputProvider<T>
  {
    private string _assocFileName;
    private IBinarySerializer2<T> _serializer;
    private int _zipEntryIndex;

    public ZipEntryReader2(string fileName, int entryIndex, IBinarySerializer2<T> serializer)
    {
      this._assocFileName = fileName;
      this._zipEntryIndex = entryIndex;
      this._serializer = serializer;
    }

    public IDisposableInputConveyer<T> CreateInput()
    {
      return (IDisposableInputConveyer<T>) new ZipEntryReader2<T>.DeserializeConveyer(this._assocFileName, this._zipEntryIndex, this._serializer);
    }

    private sealed class DeserializeConveyer : DisposableInputConveyer<T>
    {
      private string _assocFileName;
      private int _entryIndex;
      private bool _isInited;
      private ZipArchiveFile _zipArchive;
      private IBinarySerializer2<T> _serializer;
      private IDisposableInputConveyer<T> _conveyer;

      public DeserializeConveyer(string assocFile, int entryIndex, IBinarySerializer2<T> serializer)
      {
        this._assocFileName = assocFile;
        this._entryIndex = entryIndex;
        this._serializer = serializer;
      }

      public void init()
      {
        if (this._isInited)
          return;
        this._zipArchive = new ZipArchiveFile(this._assocFileName);
        ZipArchiveStream zipArchiveStream = new ZipArchiveStream(this._assocFileName, CompressionMode.Decompress, true);
        ZipArchiveEntry zipArchiveEntry = (ZipArchiveEntry) null;
        // The index is zero-based: for entryIndex 2 the loop calls GetNextEntry three times and
        // stops on the third entry; running out of entries first throws ArgumentException.
        for (int index = 0; index <= this._entryIndex; ++index)
        {
          zipArchiveEntry = zipArchiveStream.GetNextEntry();
          if (zipArchiveEntry == null)
            throw new ArgumentException();
        }
        // A directory entry has no data to deserialize, so it is rejected as well.
        if (zipArchiveEntry.IsDirectory)
          throw new ArgumentException();
        this._conveyer = this._serializer.GetInputConveyer((Stream) zipArchiveStream);
        // The flag is set only after every step has succeeded, so a failed init is tried again on
        // the next Read.
        this._isInited = true;
      }

      public override T Read()
      {
        this.init();
        return this._conveyer.Read();
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          if (this._conveyer != null)
            this._conveyer.Dispose();
          if (this._zipArchive != null)
            this._zipArchive.Dispose();
        }
      }
    }
  }
}
