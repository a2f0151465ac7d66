using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
  /// <summary>
  /// Implements typed data set.
  /// </summary>
  /// <typeparam name="T">Type of data to be accessed in data set.</typeparam>
  public class TypedDataSet<T> : INavigableDataSet<T, long>
  {
    #region Construction, copying & destroying

    /// <summary>
    /// Initializes a new instance of TypedDataSet class.
    /// </summary>
    /// <param name="stream">The text input stream which should be read or used for
    /// access.</param>
    /// <param name="encoding">The text encoding which should be used when reading to
    /// the <paramref name="stream"/>.</param>
    /// <param name="serializer">Serializer for <typeparamref name="T"/> type.</param>
    /// <param name="traits">The traits of the loaded dataset (see also <see cref="DataSetTraits"/> class).</param>
    /// <param name="ownsStream">Should the data set object take the ownership onto the input stream,
    /// i.e. close the stream when dataSet object is disposed.</param>
    /// <param name="autoFlush">Parameter for initializing the AutoFlush property.</param>
    /// <exception cref="System.ArgumentNullException">
    /// System.ArgumentNullException is raised IF stream argument is a null reference.
    /// </exception>
    public TypedDataSet(Stream stream, Encoding encoding, IObjectSerializer<T> serializer,
      DataSetTraits traits, bool ownsStream, bool autoFlush = true)
    {
      if (stream == null)
        throw new ArgumentNullException("stream");

      mStream = stream;
      mIsFileStream = stream is FileStream;
      mOwnsStream = ownsStream;
      mEncoding = encoding;
      mSerializer = serializer;
      AutoFlush = autoFlush;
      // Captured once so MoveToBegin returns to where this data set began, for example just after
      // a header, not to offset zero.
      mStreamStarting = stream.Position;
      mTraits = traits;
    }

    #endregion

    #region Iterations support

    /// <summary>
    /// CR LF written after each record when record separators are enabled; ReadLine on the reading
    /// side consumes it.
    /// </summary>
    private static readonly byte[] _record_separator = new byte[] { 13, 10 };

    /// <summary>
    /// Moves the current position to the stream beginning.
    /// </summary>
    public void MoveToBegin()
    {
      var retValue = mStream.Seek(mStreamStarting, SeekOrigin.Begin);
    }

    /// <summary>
    /// Moves the current position to the end of the stream.
    /// </summary>
    public void MoveToEnd()
    {
      long retValue = mStream.Seek(0, SeekOrigin.End);
    }

    /// <summary>
    /// Gets stream for getting next record. If <see cref="DataSetTraits"/> use <see langref="true"/>
    /// for record separator, reads next line from the underlining stream, into
    /// the temporary stream. Otherwise returns underlining stream.
    /// </summary>
    private ResourceWrapper<Stream> _GetContentStreamForNextRecord()
    {
      // With separators, each record is one text line copied into a private MemoryStream, so the
      // serializer cannot read past it.
      if (mTraits.UseRecordSeparator)
      {
        NavigableStreamReader navigatorProxy = _GetNavigator();
        string recordText = navigatorProxy.ReadLine();
        // A null line means the end of the data; GetNextRecord turns that into
        // EndOfStreamException.
        if (recordText == null)
          return null;

        return new ResourceWrapper<Stream>(
          new MemoryStream(navigatorProxy.CurrentEncoding.GetBytes(recordText)), /*ownsResource = */ true);
      }
      else
      {
        // Without separators the serializer reads straight from the shared stream, and the wrapper
        // must not close it.
        return new ResourceWrapper<Stream>(mStream, /*ownsResource = */ false);
      }
    }

    /// <summary>
    /// Retrieves the next record from the object and moves the current position to the next record.
    /// </summary>
    /// <returns>Reference to object containing of new record. Current position is moved on the next
    /// record after method returns.</returns>
    /// <exception cref="EndOfStreamException">Attempt to get next record after end of stream is reached.</exception>
    /// <remarks>
    /// Note: that means that in case of if implementation class is based on stream, previous object returned
    /// may be outside reading cache after calling this method and you may receive next object but not current (previous)
    /// one, so do not keep reference to these objects for future use (acsess to them can lead to data exceptions or
    /// similar out-of-scope exceptions).
    /// </remarks>
    public T GetNextRecord()
    {
      using (var stream = _GetContentStreamForNextRecord())
      {
        // The cast to object makes this a reference check on the wrapper and skips any
        // user-defined equality operator.
        if ((object)stream == null)
          throw new EndOfStreamException();

        return mSerializer.Deserialize(stream.Get(), mEncoding);
      }
    }

    /// <summary>
    /// Used for determining whether or not end of stream is reached.
    /// </summary>
    /// <returns>
    /// true if the current position is the end of the dataset stream, otherwise <see langref="false"/>.
    /// </returns>
    public bool IsEof()
    {
      if (!mTraits.UseRecordSeparator)
        return mStream.Position == mStream.Length;

      // With separators the reader's buffer decides, since the raw stream position can already be
      // ahead of what has been consumed.
      return _GetNavigator().EndOfStream;
    }

    /// <summary>
    /// Adds a new record into a data set.
    /// </summary>
    /// <param name="record">Reference to new record object.</param>
    public void AppendRecord(T record)
    {
      mSerializer.Serialize(mStream, mEncoding, record);
      if (mTraits.UseRecordSeparator)
        mStream.Write(_record_separator, 0, _record_separator.Length);
      if (AutoFlush)
        Flush();
    }

    #endregion

    #region INavigableDataSetWriter<T> members

    #region Public interface

    bool mAutoFlush;

    /// <summary>
    /// Gets or sets the AutoFlush property value. If AutoFlush is <see langref="true"/>,
    /// only requered internal buffers are flushed after each DataSet.AppendRecord() call.
    /// If AutoFlush is false, internal buffers keep contents since previous flush operation
    /// until .Flush() is requested explicitly.
    /// </summary>
    public bool AutoFlush
    {
      get { return mAutoFlush; }
      set { mAutoFlush = value; }
    }

    /// <summary>
    /// Flushes internal buffers if any (not only dirty once).
    /// </summary>
    public void Flush()
    {
      if (mIsFileStream)
      {
        // The type was checked in the constructor, but mStream can become null after Close, so the
        // cast is checked again.
        FileStream s = mStream as FileStream;
        if (s != null)
          s.Flush(/* bool flushToDisk */ true);
      }
      else
        mStream.Flush();
    }

    /// <summary>
    /// Closes the underlying input stream associated with current position.
    /// </summary>
    public void Close()
    {
      if (mStream != null)
      {
        mStream.Close();
        mStream = null;
      }
    }

    #endregion

    #endregion

    #region Navigation

    #region Navigation implementation

    private NavigableStreamReader _GetNavigator()
    {
      if (mNavigator == null)
      {
        // Created lazily and then reused, so every separator-based read and seek goes through the
        // same buffered reader.
        mNavigator = new NavigableStreamReader(mStream, mEncoding, mTraits.NavigateToForwardByUsingRead);
      }
      return mNavigator;
    }

    /// <summary>
    /// Gets base object for stream.
    /// </summary>
    protected Stream GetStream()
    {
      return mStream;
    }

    #endregion

    #region INavigable Members

    /// <summary>
    /// Gets the index of the current record in the data set.
    /// </summary>
    /// <returns>Zero-based index of current record.</returns>
    /// <remarks>
    /// If end is reached, returns Length (or value similar to it).
    /// </remarks>
    public long GetPosition()
    {
      // Positions come from the navigator or the raw stream depending on the traits, and values
      // from one source are not valid for the other.
      return mTraits.UseRecordSeparator
        ? _GetNavigator().Position
        : GetStream().Position;
    }

    /// <summary>
    /// Moves to the specified record in data set.
    /// </summary>
    public void SetPosition(long position)
    {
      if (mTraits.UseRecordSeparator)
        _GetNavigator().Position = position;
      else
        GetStream().Position = position;
    }

    #endregion

    #endregion

    #region Disposing

    /// <summary>
    /// Releases the unmanaged resources used by the TypedDataSet class and optionally releases
    /// the managed resources.
    /// </summary>
    /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged
    /// resources; <see langword="false"/> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // A stream that is not owned stays open for the caller; the reference is dropped either way.
      if (mOwnsStream)
        Close();
      mStream = null; // protection against stupid accidents
    }

    /// <summary>
    /// Releases all the unmanaged resources used by current instance of the TypedDataSet class.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // No finalizer is declared here, so this only matters for derived classes that add one.
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Protected data

    #region Navigation

    NavigableStreamReader mNavigator;

    #endregion

    Stream mStream;
    bool mOwnsStream;
    bool mIsFileStream;
    readonly Encoding mEncoding;
    readonly long mStreamStarting;
    private readonly IObjectSerializer<T> mSerializer;
    private readonly DataSetTraits mTraits;

    #endregion
  }
}
