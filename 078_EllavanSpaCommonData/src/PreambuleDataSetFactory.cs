/*
 * Creates navigable data sets that by default begin the stream with the encoding's preamble, after
 * which the base factory builds the data set over that stream.
 */
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
    public class PreambuleDataSetFactory<T, TParameter> : ParameterDataSetFactory<T, TParameter>
    {
        private bool useEncodingPreambule;
        
        public PreambuleDataSetFactory(IObjectSerializer<T> contentSerializer)
            : base(contentSerializer)
        {
            // Preamble writing is on unless a caller turns it off after construction.
            this.UseEncodingPreambule = true;
        }

        public bool UseEncodingPreambule
        {
            get
            {
                return this.useEncodingPreambule;
            }
            set
            {
                this.useEncodingPreambule = value;
            }
        }

        protected override INavigableDataSet<T, long> CreateCore(TParameter parameter, Stream stream, Encoding encoding, DataSetTraits traits, bool ownsStream)
        {
            if (this.UseEncodingPreambule)
            {
                // An encoding without a preamble returns an empty array, so nothing is written.
                var preamble = encoding.GetPreamble();
                stream.Write(preamble, 0, preamble.Length);
            }
            
            // Once any preamble is written, this delegates to the overload that takes no
            // parameter.
            return this.CreateCore(stream, encoding, traits, ownsStream);
        }
    }
}
