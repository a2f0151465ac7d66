/*
 * Holds a version and text encoding for building data set factories. The default factory it
 * returns is a new VersionDataSetFactory that receives the current Version and the caller's
 * serializer.
 */
using System;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
	public partial class DataSetAccessorFactory : IDataSetAccessorFactory
	{
		private Encoding _encoding;
		private Version _version;

		public DataSetAccessorFactory(Version version, Encoding encoding)
		{
			Version = version;
			Encoding = encoding;
		}

		public Version Version
		{
			get { return _version; }
			set
			{
				// Version cannot be null, so the constructor throws on a null version; Encoding
				// has no such check.
				if (value == null) { throw new ArgumentNullException("value"); }

				_version = value;
			}
		}

		public Encoding Encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

		private static IObjectSerializer<T> CreateDefaultSerializer<T>() where T : class
		{
			return new JsonObjectSerializer<T>();
		}

		#region Implementation of IDataSetAccessorFactory

		public IDataSetFactory<T, VersionHeader> GetDefaultDataSetFactory<T>(IObjectSerializer<T> serializer)
		{
		    return new VersionDataSetFactory<T>(Version, serializer);
		}

		#endregion

		private VersionHeader CreateVersionHeader()
		{
			return new VersionHeader(Version);
		}
	}
}
