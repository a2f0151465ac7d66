/*
 * Builds file-backed or stream-backed data sets, either plain typed ones or ones whose file starts
 * with a header object. Every file overload follows the same order: open or create a FileStream
 * with no sharing, wrap it in a ResourceWrapper, hand the stream to TypedDataSet or
 * TypedDataSetHolder, then call Detach. Detach is reached only after the data set has been built.
 * If construction throws, the using block disposes the still-wrapped stream, so the file handle is
 * released. Overloads without a separator argument pass the shared CR LF separator, and the trait
 * factories supply the usual text and binary settings.
 */
using System;
using System.IO;
using System.Text;


namespace Ellavan.Spa.Common.Data
{
    public static class DataSetUtils
    {
        /// <summary>
        /// Default separator between the header and the records: the two bytes CR and LF. Every
        /// overload that takes no separator argument uses it.
        /// </summary>
        static readonly byte[] sHeaderSeparator = new byte[] { (byte)'\r', (byte)'\n' };

        #region Creation methods with Defaults

        /// <summary>
        /// Creates a new file and builds a headerless TypedDataSet over it. The data set is
        /// returned directly, not wrapped in a FileDataSet, so the file name is not kept with it.
        /// </summary>
        public static TypedDataSet<T> CreateDataSet<T>(
            string fileName,
            Encoding encoding,
            IObjectSerializer<T> serializer,
            DataSetTraits traits,
            bool isCreateByTemp) where T : class
        {
            using (var skippableStream = CreateStream(fileName, isCreateByTemp))
            {
                var rawDataSet = new TypedDataSet<T>(skippableStream.Get(), encoding,
                                                serializer, traits, true, true);
                // Runs only once the constructor has returned. A throwing constructor skips this
                // line, and the using block then disposes the new stream.
                skippableStream.Detach();

                return rawDataSet;
            }
        }

        /// <summary>
        /// Same as the overload below, with the default CR LF header separator filled in.
        /// </summary>
        public static FileDataSet<T> CreateDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            THeader header,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits,
            bool isCreateByTemp)
        {
            return CreateDataSet(
                         fileName,
                         encoding,
                         header,
                         headerSerializer,
                         factory,
                         traits,
                         sHeaderSeparator,
                         isCreateByTemp);
        }

        // All owned.
        public static FileDataSet<T> CreateDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            THeader header,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits,
            Byte[] headerSeparator,
            bool isCreateByTemp)
        {
            INavigableDataSet<T, Int64> typedDataSet;
            using (var skippableStream = CreateStream(fileName, isCreateByTemp))
            {
                // Create writes the given header to the new stream. DetachDataSet takes the data
                // set out of the temporary holder, which is then dropped.
                typedDataSet =
                    TypedDataSetHolder<THeader, T>.Create(
                        skippableStream.Get(), encoding, header,
                        headerSerializer, factory, traits,
                        true, headerSeparator).DetachDataSet();
                skippableStream.Detach();

                return new FileDataSet<T>(fileName, typedDataSet);
            }
        }

        /// <summary>
        /// Opens an existing headerless file. FileMode.Open makes File.Open throw
        /// FileNotFoundException if the file is missing, before any data set is built.
        /// </summary>
        public static FileDataSet<T> OpenDataSet<T>(
            string fileName,
            Encoding encoding,
            FileAccess fileAccess,
            IObjectSerializer<T> serializer,
            DataSetTraits traits) where T : class
        {
            using (var skippableStream = OpenStream(fileName, fileAccess))
            {
                var rawDataSet = new TypedDataSet<T>(skippableStream.Get(), encoding,
                                serializer, traits, true, true);
                skippableStream.Detach();

                return new FileDataSet<T>(fileName, rawDataSet);
            }
        }

        // THeader - any, all owned.
        public static FileDataSet<T> OpenOrCreateDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            FileAccess fileAccess,
            THeader header,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits) where THeader : class =>
            OpenOrCreateDataSet(
                fileName,
                encoding,
                fileAccess,
                header,
                headerSerializer,
                factory,
                traits,
                sHeaderSeparator);

        public static FileDataSet<T> OpenOrCreateDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            FileAccess fileAccess,
            THeader header,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits,
            Byte[] headerSeparator)
        {
            // Checked before the stream is opened, because OpenOrCreateStream may create the file,
            // and a check made afterwards would always see it. Example: on the first call the file
            // is absent, so Create writes the given header. On later calls Open reads the stored
            // header back, and the header argument is ignored.
            bool isFileExist = File.Exists(fileName);

            using (var skippableStream = OpenOrCreateStream(fileName, fileAccess))
            {
                INavigableDataSet<T, Int64> typedDataSet =
                    (
                        isFileExist ?
                            TypedDataSetHolder<THeader, T>.Open(
                                skippableStream.Get(), encoding, headerSerializer, factory,
                                traits, true, headerSeparator) :
                            TypedDataSetHolder<THeader, T>.Create(
                                skippableStream.Get(), encoding, header,
                                headerSerializer, factory, traits,
                                true, headerSeparator)
                    ).DetachDataSet();
                skippableStream.Detach();

                return new FileDataSet<T>(fileName, typedDataSet);
            }
        }

        // THeader - any, all owned.
        public static FileDataSet<T> OpenDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            FileAccess fileAccess,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits) =>
            OpenDataSet(
                fileName,
                encoding,
                fileAccess,
                headerSerializer,
                factory,
                traits,
                sHeaderSeparator);

        /// <summary>
        /// Opens an existing file and reads its header with headerSerializer. The factory then
        /// builds the record data set from that header.
        /// </summary>
        public static FileDataSet<T> OpenDataSet<T, THeader>(
            string fileName,
            Encoding encoding,
            FileAccess fileAccess,
            IObjectSerializer<THeader> headerSerializer,
            IDataSetFactory<T, THeader> factory,
            DataSetTraits traits,
            Byte[] headerSeparator)
        {
            INavigableDataSet<T, Int64> typedDataSet;
            using (var skippableStream = OpenStream(fileName, fileAccess))
            {
                typedDataSet =
                    TypedDataSetHolder<THeader, T>.Open(
                        skippableStream.Get(), encoding,
                        headerSerializer, factory, traits,
                        true, headerSeparator).DetachDataSet();
                skippableStream.Detach();

                return new FileDataSet<T>(fileName, typedDataSet);
            }
        }

        // THeader - any, stream: input stream - owned.
        public static INavigableDataSet<T, Int64> OpenDataSet<T, THeader>(
                                    Stream stream,
                                    Encoding encoding,
                                    IObjectSerializer<THeader> headerSerializer,
                                    IDataSetFactory<T, THeader> factory,
                                    DataSetTraits traits) =>
            OpenDataSet(stream, encoding, headerSerializer, factory, traits, sHeaderSeparator);

        /// <summary>
        /// The caller's stream is passed straight through with no wrapper. If Open throws, nothing
        /// here disposes the stream.
        /// </summary>
        public static INavigableDataSet<T, Int64> OpenDataSet<T, THeader>(
                                    Stream stream,
                                    Encoding encoding,
                                    IObjectSerializer<THeader> headerSerializer,
                                    IDataSetFactory<T, THeader> factory,
                                    DataSetTraits traits,
                                    Byte[] headerSeparator) =>
            TypedDataSetHolder<THeader, T>.Open(stream, encoding, headerSerializer, factory, traits, true, headerSeparator).DetachDataSet();

        /// <summary>
        /// FileShare.None means no other handle, in this process or another, can open the file
        /// while the returned data set holds it.
        /// </summary>
        static ResourceWrapper<FileStream> CreateStream(string fileName, bool isCreateByTemp) =>
            WrappersHelper.CreateResourceWrapper(FileUtils.CreateNewFile(fileName, isCreateByTemp, FileAccess.ReadWrite, FileShare.None), true);

        static ResourceWrapper<FileStream> OpenStream(string fileName, FileAccess fileAccess) =>
            WrappersHelper.CreateResourceWrapper(File.Open(fileName, FileMode.Open, fileAccess, FileShare.None), true);

        static ResourceWrapper<FileStream> OpenOrCreateStream(string fileName, FileAccess fileAccess) =>
            WrappersHelper.CreateResourceWrapper(FileUtils.OpenOrCreateFile(fileName, fileAccess, FileShare.None), true);

        /// <summary>
        /// Each call returns a new instance, so a caller that changes the traits does not affect
        /// anyone else. Text traits separate records with a record separator.
        /// </summary>
        public static DataSetTraits GetDefaultTextTraits() =>
            new DataSetTraits
            {
                UseRecordSeparator = true,
                NavigateToForwardByUsingRead = false
            };

        /// <summary>
        /// Binary traits use no record separator. Like the text traits, they do not navigate
        /// forward by reading.
        /// </summary>
        public static DataSetTraits GetDefaultBinaryTraits() =>
            new DataSetTraits
            {
                UseRecordSeparator = false,
                NavigateToForwardByUsingRead = false
            };

        #endregion
    }
}
