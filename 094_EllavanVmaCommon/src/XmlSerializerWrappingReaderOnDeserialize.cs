/*
 * Hooks deserialization so that the XmlReader inside the XmlSerializationReader is replaced by
 * whatever the supplied function returns, such as a filtering reader. The replacement happens
 * before the wrapped serializer's Deserialize runs.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.Vma.Common
{
    class XmlSerializerWrappingReaderOnDeserialize : XmlSerializerWrapper
    {
        private readonly Func<XmlReader, XmlReader> wrapper;

        public XmlSerializerWrappingReaderOnDeserialize(XmlSerializer serializer, Func<XmlReader, XmlReader> wrapper): base(serializer)
        {
            if (wrapper == null) 
                throw new ArgumentNullException("wrapper");
            this.wrapper = wrapper;
        }

        protected override object Deserialize(XmlSerializationReader reader)
        {
            // This must come before base.Deserialize, which then reads through the replaced
            // reader.
            WrapReader(reader);
            return base.Deserialize(reader);
        }

        private void WrapReader(XmlSerializationReader reader)
        {
            // r is the non-public field declared on XmlSerializationReader that holds the reader.
            var r = (XmlReader) ReflectionHelper.GetNonPublicInstanceFieldValue(reader, "r", typeof (XmlSerializationReader));
            var wrapped = wrapper(r);
            ReflectionHelper.SetNonPublicInstanceFieldValue(reader, "r", wrapped, typeof(XmlSerializationReader));
        }
    }
}
