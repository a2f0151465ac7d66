/*
 * Creates typed data sets over a stream with one fixed content serializer. The public Create goes
 * through the virtual CreateCore, whose default ignores the parameter. Subclasses can override it
 * to use the parameter and still call the non-virtual overload that builds the TypedDataSet.
 */
namespace Ellavan.Spa.Common.Data
{
    public class ParameterDataSetFactory<T, TParameter> : IDataSetFactory<T, TParameter>
    {
        private bool autoFlash;
        private readonly IObjectSerializer<T> contentSerializer;

        public ParameterDataSetFactory(IObjectSerializer<T> contentSerializer)
        {
            this.contentSerializer = contentSerializer;
            // AutoFlash starts true and is read each time a data set is built, so changing it
            // affects only data sets created afterwards.
            this.AutoFlash = true;
        }

        /// <summary>AutoFlush property for writing.</summary>
        public bool AutoFlash
        {
            get { return this.autoFlash; }
            set { this.autoFlash = value; }
        }

        public INavigableDataSet<T, long> Create(TParameter parameter, System.IO.Stream stream, System.Text.Encoding encoding, DataSetTraits traits, bool ownsStream)
        {
            return this.CreateCore(parameter, stream, encoding, traits, ownsStream);
        }

        protected virtual INavigableDataSet<T, long> CreateCore(TParameter parameter, System.IO.Stream stream, System.Text.Encoding encoding, DataSetTraits traits, bool ownsStream)
        {
            return this.CreateCore(stream, encoding, traits, ownsStream);
        }

        protected TypedDataSet<T> CreateCore(System.IO.Stream stream, System.Text.Encoding encoding, DataSetTraits traits, bool ownsStream)
        {
            // ownsStream is passed through unchanged, so this factory neither closes the stream
            // nor keeps any reference to it.
            return new TypedDataSet<T>(stream, encoding, contentSerializer, traits, ownsStream, AutoFlash);
        }
    }
}
