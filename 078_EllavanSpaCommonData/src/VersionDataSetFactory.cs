/*
 * Builds data sets only for headers whose version equals the version given to the factory, and
 * rejects a missing header or version, or a mismatched one, before passing on to the base
 * creation. VersionHeader carries that version as a serialized text member kept in a version
 * holder.
 */
using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
  /// <summary>
  /// Implementation of data set factory which uses version header.
  /// </summary>
  public class VersionDataSetFactory<T> : ParameterDataSetFactory<T, VersionHeader>
  {
    private readonly Version mCurrentVersion;

    public VersionDataSetFactory(Version currentVersion, IObjectSerializer<T> contentSerializer)
      : base(contentSerializer)
    {
      mCurrentVersion = currentVersion;
      AutoFlash = true;
    }

    protected override INavigableDataSet<T, long> CreateCore(VersionHeader parameter, Stream stream, Encoding encoding, DataSetTraits traits, bool ownsStream)
    {
      if (parameter == null)
        throw new ArgumentNullException("parameter");

      Version parameterVersion = parameter.GetVersionNumber();
      if (parameterVersion == null)
        throw new InvalidDataException("Invalid parameter passed to factory method.");

      // Any difference rejects the header, even an extra zero part: Version 1.2 compares less than
      // 1.2.0 because its unset build counts as -1.
      if (parameterVersion.CompareTo(mCurrentVersion) != 0)
        throw new InvalidDataException("Provided parameter does not match current version.");

      // Once the header has passed the checks, the base overload builds the set from the stream
      // alone.
      return CreateCore(stream, encoding, traits, ownsStream);
    }
  }

  /// <summary>
  /// Base class for various kind of header objects.
  /// </summary>
  [System.Runtime.Serialization.DataContract]
  public class VersionHeader : IVersion
  {
    private VersionHolder mHolder;

    public VersionHeader()
    {
      mHolder = new VersionHolder();
    }

    public VersionHeader(Version source)
    {
      mHolder = new VersionHolder(source);
    }

    [System.Runtime.Serialization.DataMember]
    public string Version
    {
      get { return mHolder.Text; }
      set { mHolder.Text = value; }
    }

    public Version GetVersionNumber()
    {
      return mHolder.GetVersionNumber();
    }

    [System.Runtime.Serialization.OnDeserializing]
    private void OnDeserializing(System.Runtime.Serialization.StreamingContext c)
    {
      // Data-contract deserialization skips constructors, so the holder must be created here
      // before the Version setter writes into it.
      mHolder = mHolder ?? new VersionHolder();
    }
  }
}
