/*
 * Gives read-only access to a data set stored as one entry in a zip archive. Every operation that
 * creates, writes or deletes throws NotSupportedException. OpenReader and OpenNavigableReader open
 * the entry's input stream and pass it to DataSetUtils.OpenDataSet together with the encoding,
 * header serializer, factory and traits. Exists only checks whether the entry is present in the
 * archive.
 */
using System;
using System.Text;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Common.Data
{
    public class CompressedDataSet<T, THeader> : INavigableDataSetAccessor<T, long> where THeader : class
	{
        private readonly ZipArchiveFile m_ZipFile;
        private readonly string m_EntryName;
        private readonly Encoding m_Encoding;
        private readonly IDataSetFactory<T, THeader> m_Factory;
        private readonly IObjectSerializer<THeader> m_HeaderSerializer;
        private readonly DataSetTraits m_Traits;

	    public CompressedDataSet(ZipArchiveFile zipFile, String entryName, Encoding encoding, THeader defaultHeader,
                                 IObjectSerializer<THeader> headerSerializer, IDataSetFactory<T, THeader> factory, 
                                 DataSetTraits traits)
	    {
            m_ZipFile = zipFile;
            m_EntryName = entryName;
            m_Encoding = encoding;
	        m_HeaderSerializer = headerSerializer;
	        m_Factory = factory;
            m_Traits = traits;
	    }

        public IDataSetWriter<T> Create()
        {
            throw new NotSupportedException();
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        public IDataSetWriter<T> OpenWriter()
        {
            throw new NotSupportedException();
        }

        public IDataSetReader<T> OpenReader()
        {
            return OpenNavigableReader();
        } 

        public INavigableDataSetWriter<T, long> CreateNavigable()
        {
            throw new NotSupportedException();
        }

        public INavigableDataSetWriter<T, long> OpenNavigableWriter()
        {
            throw new NotSupportedException();
        }

        public INavigableDataSet<T, long> OpenOrCreateNavigable()
        {
            throw new NotSupportedException();
        }

	    public INavigableDataSetReader<T, long> OpenNavigableReader()
	    {
			// The holder is detached only after OpenDataSet returns. If opening throws, the using
			// block still disposes the holder and the stream with it. On success, the stream is
			// left to the returned data set.
			using (var holder = WrappersHelper.CreateResourceWrapper( m_ZipFile.GetInputStream(m_EntryName), true))
			{    
                var dataset = DataSetUtils.OpenDataSet(new StreamNoThrowWrapper(holder.Get()), m_Encoding, m_HeaderSerializer, m_Factory, m_Traits);
	            holder.Detach();
				return dataset;
			}
	    }

		/// <summary>
		/// True when the archive's entry lookup returns a non-null entry. The entry's content is
		/// not opened or checked.
		/// </summary>
		public bool Exists
		{
			get { return ZipUtils.GetFileEntry( this.m_ZipFile, this.m_EntryName) != null; }
		}
	}
}
