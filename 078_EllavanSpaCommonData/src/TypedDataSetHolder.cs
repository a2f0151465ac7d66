using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
  /// <summary>
  /// Provides safe, disposable entry point to typed data set.
  /// Holds reference to header object and primary typed data set. Disposing the holder also
  /// disposes header object and indirectly disposes primary data set if it has not been
  /// taken by <see cref="DetachDataSet"/> method.
  /// </summary>
  public sealed class TypedDataSetHolder<THeader, T> : IDisposable
  {
    /// <summary>
    /// Gets data set header.
    /// </summary>
    public THeader Header
    {
      get { return mHeader; }
    }

    private void _SetHeader(THeader value)
    {
      mHeader = value;
    }

    /// <summary>
    /// Gets reference of main data holded by header.
    /// </summary>
    public INavigableDataSet<T, long> DataSet
    {
      get { return mDataSet; }
    }

    private void _SetDataSet(INavigableDataSet<T, long> value)
    {
      mDataSet = value;
    }

    /// <summary>
    /// Unlinks data set from the holder. This method can be used for releasing data set
    /// but keeping reference to it after the holder is disposed.
    /// </summary>
    /// <returns>Reference to data set previously stored in the holder.</returns>
    /// <remarks>Property <see cref="DataSet"/> will return null after this method returns.</remarks>
    public INavigableDataSet<T, long> DetachDataSet()
    {
      INavigableDataSet<T, long> retval = DataSet;
      // After this, Dispose skips the data set and the caller becomes responsible for disposing
      // it.
      _SetDataSet(null);
      return retval;
    }

    private TypedDataSetHolder(THeader header, INavigableDataSet<T, long> dataSet)
    {
      _SetHeader(header);
      _SetDataSet(dataSet);
    }

    #region IDisposable Members

    /// <summary>
    /// Disposes the holder, related header object, and primary data set if not detached yet.
    /// </summary>
    public void Dispose()
    {
      // The header is disposed even after DetachDataSet; only the data set can be taken out of the
      // holder.
      Utils.DisposeManagedResourceIfNeeded(Header, true);
      if (DataSet != null)
        DataSet.Dispose();
    }

    #endregion

    private THeader mHeader;
    private INavigableDataSet<T, long> mDataSet;

    /// <summary>
    /// Utility method for combining predefined data set header and data set contents
    /// serialization.
    /// </summary>
    /// <param name="stream">Stream to write the serialized contents into.</param>
    /// <param name="encoding">The text encoding which should be used when saving the
    /// contents to <paramref name="stream"/>.</param>
    /// <param name="header">The header object to be serialized.</param>
    /// <param name="headerSerializer">Header serializer.</param>
    /// <param name="factory">Data container factory; can be <see cref="DelegateDataSetFactory{T}"/> or any specific
    /// <see cref="IDataSetFactory{T}"/> class.</param>
    /// <param name="traits">The group of options which should be applied to the object being
    /// created.</param>
    /// <param name="ownsStream">Should the data set object take the ownership onto the input stream,
    /// i.e. close the stream when dataSet object is disposed.</param>
    /// <returns>Reference to new instance of <see cref="TypedDataSetHolder{TGroupHeader,T}"/>.</returns>
    /// <remarks>As per limitations of <see cref="TypedDataSetHolder{TGroupHeader,T}"/> returns it does not
    /// check for negotiable exception safety guarantee in the case if the factory fails,
    /// but <see cref="TypedDataSetHolder{TGroupHeader,T}"/>)'s constructor does not.</remarks>
    public static TypedDataSetHolder<THeader, T> Create(
      Stream stream,
      Encoding encoding,
      THeader header,
      IObjectSerializer<THeader> headerSerializer,
      IDataSetFactory<T, THeader> factory,
      DataSetTraits traits,
      bool ownsStream,
      byte[] headerSeparator)
    {
      if (factory == null)
        throw new ArgumentNullException("factory");

      // The header is written and flushed before the factory sees the stream, so the data set
      // records its starting position just past the header and separator.
      _SaveHeaderData(stream, encoding, header, headerSerializer, true, headerSeparator);

      // The wrapper disposes the new data set if anything below throws; Detach hands ownership to
      // the holder only once construction has succeeded.
      using (ResourceWrapper<INavigableDataSet<T, long>> autoPointer =
              WrappersHelper.CreateResourceWrapper<INavigableDataSet<T, long>>(
                factory.Create(header, stream, encoding, traits, ownsStream), /*transferOwnership = */ true))
      {
        // Forces AutoFlush on regardless of what the factory chose, so every appended record
        // reaches the stream straight away.
        autoPointer.Get().AutoFlush = true;
        var retval = new TypedDataSetHolder<THeader, T>(header, autoPointer.Get());
        autoPointer.Detach();
        return retval;
      }
    }

    /// <summary>
    /// Writes serialized data of given stream at the current position.
    /// Flushes the output stream if its a file stream.
    /// </summary>
    /// <param name="outputStream">The output stream.</param>
    /// <param name="encoding">The text encoding which should be used when saving the
    /// contents to <paramref name="outputStream"/>.</param>
    /// <param name="header">The header object to be serialized.</param>
    /// <param name="headerSerializer">Header serializer.</param>
    /// <param name="addLineSeparator">If <see langref="true"/> then line separator is added after
    /// header serialization is complete.</param>
    /// <param name="headerSeparator">The content of header separator.</param>
    private static void
    _SaveHeaderData(
      Stream outputStream,
      Encoding encoding,
      THeader header,
      IObjectSerializer<THeader> headerSerializer,
      bool addLineSeparator,
      byte[] headerSeparator)
    {
      // Order matters: serialized header first, then the separator bytes that the reading side
      // splits on.
      headerSerializer.Serialize(outputStream, encoding, header);
      // A null separator throws here after the header has already been written.
      outputStream.Write(headerSeparator, 0, headerSeparator.Length);
      // Flushing output stream could be unnecessary in the general case, but its under our control,
      // because we accept raw Stream objects for creating data sets. If no flashing is performed,
      // then Open method would fail on FileStream because ReadLine method of
      // StreamReader maintains its own buffer and we are not able to query the current stream postion.
      if (addLineSeparator)
        _FlushOutput(outputStream);
    }

    /// <summary>
    /// Flushes the output stream if it is the file stream.
    /// </summary>
    /// <param name="outputStream">The stream to close.</param>
    private static void _FlushOutput(Stream outputStream)
    {
      // FileStream gets Flush(true) so its buffers are pushed through to the disk; other streams
      // get a plain Flush.
      FileStream s = outputStream as FileStream;
      if (s != null)
        s.Flush(true);
      else
        outputStream.Flush();
    }

    private static THeader _LoadHeaderData(
        Stream stream,
        Encoding encoding,
        IObjectSerializer<THeader> headerSerializer,
        byte[] headerSeparator)
    {
      // Reads up to the separator into a separate stream, leaving the source positioned at the
      // first record when the factory is called.
      using (Stream headerSerializedStream = StreamUtils.ReadLine(stream, headerSeparator))
        return headerSerializer.Deserialize(headerSerializedStream, encoding);
    }

    /// <summary>
    /// Creates instance of TypedDataSetHolder by opening existing serialized file.
    /// </summary>
    /// <param name="stream">The text input stream which should be read or used for
    /// access.</param>
    /// <param name="encoding">The text encoding which should be used when reading to
    /// the <paramref name="stream"/>.</param>
    /// <param name="headerSerializer">Header serializer.</param>
    /// <param name="factory">Data container factory; can be <see cref="DelegateDataSetFactory{T}"/> or any specific
    /// <see cref="IDataSetFactory{T}"/> class.</param>
    /// <param name="traits">The traits of the loaded dataset (see also <see cref="DataSetTraits"/> class).</param>
    /// <param name="ownsStream">Should the data set object take the ownership onto the input stream,
    /// i.e. close the stream when dataSet object is disposed.</param>
    /// <param name="headerSeparator">The content of header separator.</param>
    /// <returns>Newly created instance of TypedDataSetHolder.</returns>
    public static TypedDataSetHolder<THeader, T> Open(
      Stream stream,
      Encoding encoding,
      IObjectSerializer<THeader> headerSerializer,
      IDataSetFactory<T, THeader> factory,
      DataSetTraits traits,
      bool ownsStream,
      byte[] headerSeparator)
    {
      if (factory == null)
        throw new ArgumentNullException("factory");

      // Stays default until the header loads, so the finally block never disposes a header that
      // was never read.
      THeader newHeader = default(THeader);

      bool mustDisposeHeader = false;
      try
      {
        // If loading throws, mustDisposeHeader is still false and nothing is disposed.
        THeader newHeader2 = _LoadHeaderData(stream, encoding, headerSerializer, headerSeparator);
        newHeader = newHeader2;
        // From here the header must be disposed if the factory or the holder constructor fails.
        mustDisposeHeader = true;

        using (ResourceWrapper<INavigableDataSet<T, long>> autoPointer =
              WrappersHelper.CreateResourceWrapper<INavigableDataSet<T, long>>(
                factory.Create(newHeader, stream, encoding, traits, ownsStream), /*transferOwnership = */ true))
        {
          autoPointer.Get().AutoFlush = true;
          TypedDataSetHolder<THeader, T> result = new TypedDataSetHolder<THeader, T>(newHeader, autoPointer.Get());
          // Cleared before Detach so the header, now owned by the holder, is not disposed by the
          // finally block on success.
          mustDisposeHeader = false;
          autoPointer.Detach();
          return result;
        }
      }
      finally
      {
        if (mustDisposeHeader)
          Utils.DisposeManagedResourceIfNeeded(newHeader, true);
      }
    }
  }
}
