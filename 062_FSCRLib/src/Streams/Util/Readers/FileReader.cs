/*
 * Reads a sequence of T from one or more files in list order, decoding each file chunk by chunk
 * through an IBinarySerializer<T>. Each GetEnumerator call builds a separate FileStreamEnumerator
 * with its own copy of the file list, so enumerations share no stream state. The enumerator opens
 * the first file on the first MoveNext. It then drains the current chunk, asks the serializer for
 * another chunk while the stream has bytes left, and moves to the next file when the stream is at
 * its end. Disposing it disposes the chunk enumerator and closes the open file.
 */
using FSCRLib.Streams.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace FSCRLib.Streams.Util.Readers
{
  public class FileReader<T> : IReader<T>, IEnumerable<T>, IEnumerable
  {
    private List<string> _fileList = new List<string>();
    private IBinarySerializer<T> _serializator;

    public FileReader(string fileName, IBinarySerializer<T> serializator)
    {
      this._fileList.Add(fileName);
      this._serializator = serializator;
    }

    public FileReader(ICollection<string> fileList, IBinarySerializer<T> serializer)
    {
      this._fileList.AddRange((IEnumerable<string>) fileList);
      this._serializator = serializer;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) this.GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
      return (IEnumerator<T>) new FileReader<T>.FileStreamEnumerator(this._fileList, this._serializator);
    }

    private sealed class FileStreamEnumerator : IEnumerator<T>, IDisposable, IEnumerator
    {
      private string _current;
      /// <summary>
      /// -1 means no file has been opened yet; nextFile increments before indexing, so the first
      /// file opened is index 0.
      /// </summary>
      private int _curFileIndex = -1;
      private List<string> _fileList = new List<string>();
      private bool _isInit;
      private FileStream _streamReader;
      private T _val;
      private IBinarySerializer<T> _serializer;
      private IEnumerator<T> _arrayEnumerator;

      public FileStreamEnumerator(ICollection<string> fileList, IBinarySerializer<T> serializer)
      {
        this._serializer = serializer;
        this._fileList.AddRange((IEnumerable<string>) fileList);
      }

      public T Current
      {
        get
        {
          return this._val;
        }
      }

      object IEnumerator.Current
      {
        get
        {
          return (object) this._val;
        }
      }

      public void Dispose()
      {
        this.Dispose(true);
        GC.SuppressFinalize((object) this);
      }

      protected void Dispose(bool disposing)
      {
        if (!disposing)
          return;
        this.Clear();
      }

      /// <summary>
      /// Tries the current chunk first, then a new chunk from the same file, then the next file. An
      /// empty file list ends at once: Init finds no file, _streamReader stays null and readChunk
      /// fails.
      /// </summary>
      public bool MoveNext()
      {
        this.Init();
        do
        {
          if (this.readVal())
            return true;
        }
        while (this.readChunk() || this.nextFile());
        return false;
      }

      /// <summary>
      /// Reset leaves the position unchanged; to start over, take a new enumerator from
      /// GetEnumerator.
      /// </summary>
      public void Reset()
      {
      }

      public void Clear()
      {
        this.destroyByteChunkEnumerator();
        this.resetFilename();
        this._curFileIndex = -1;
        this._isInit = false;
      }

      private void destroyByteChunkEnumerator()
      {
        if (this._arrayEnumerator == null)
          return;
        this._arrayEnumerator.Dispose();
      }

      private void resetFilename()
      {
        this._current = (string) null;
        if (this._streamReader != null)
          this._streamReader.Close();
        this._isInit = false;
      }

      private bool nextFile()
      {
        this.resetFilename();
        // Returns false once the last file has been used; a null entry in the list also stops the
        // enumeration there, even if files follow it.
        if (this._curFileIndex < this._fileList.Count - 1)
        {
          ++this._curFileIndex;
          this._current = this._fileList[this._curFileIndex];
        }
        else
          return false;
        if (this._current == null)
          return false;
        // FileMode.Open requires the file to exist, so a missing file throws here, during
        // MoveNext.
        this._streamReader = new FileStream(this._current, FileMode.Open, FileAccess.Read);
        return true;
      }

      private bool readChunk()
      {
        if (this._streamReader == null || this._streamReader.Position == this._streamReader.Length)
          return false;
        // Each call deserializes one chunk at the current stream position; if that chunk is empty,
        // readVal fails and the loop in MoveNext asks for another.
        this._arrayEnumerator = this._serializer.ReadFromStream((Stream) this._streamReader).GetEnumerator();
        return true;
      }

      private bool readVal()
      {
        if (this._arrayEnumerator == null || !this._arrayEnumerator.MoveNext())
          return false;
        this._val = this._arrayEnumerator.Current;
        return true;
      }

      public void Init()
      {
        if (this._isInit)
          return;
        this.nextFile();
        this._isInit = true;
      }
    }
  }
}
