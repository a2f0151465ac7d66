/*
 * Subclasses XmlSerializer and forwards its four protected members, CreateReader, CreateWriter,
 * Deserialize and Serialize, to the same-named non-public methods of another serializer through
 * ReflectionHelper. A derived class can then override one of them, as
 * XmlSerializerWrappingReaderOnDeserialize does, and still reach the wrapped serializer through
 * base.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.Vma.Common
{
    class XmlSerializerWrapper : XmlSerializer
    {
        private readonly XmlSerializer serializer;

        public XmlSerializerWrapper(XmlSerializer serializer)
        {
            if (serializer == null) throw new ArgumentNullException("serializer");
            this.serializer = serializer;
        }

        protected override XmlSerializationReader CreateReader()
        {
            // The call takes the method name and the wrapped serializer's runtime type; null
            // stands for no arguments.
            return (XmlSerializationReader) ReflectionHelper.InvokeNonPublicInstanceNonOverloadedMethod(serializer, "CreateReader", null, this.serializer.GetType());
            
        }

        protected override XmlSerializationWriter CreateWriter()
        {
            return (XmlSerializationWriter)ReflectionHelper.InvokeNonPublicInstanceNonOverloadedMethod(serializer, "CreateWriter", null, this.serializer.GetType());
        }

        protected override object Deserialize(XmlSerializationReader reader)
        {
            // The reader is passed unchanged as the only argument.
            return ReflectionHelper.InvokeNonPublicInstanceNonOverloadedMethod(serializer, "Deserialize",
                new object[] { reader }, this.serializer.GetType());
        }

        protected override void Serialize(object o, XmlSerializationWriter writer)
        {
            ReflectionHelper.InvokeNonPublicInstanceNonOverloadedMethod(serializer, "Serialize",
                new[] { o, writer }, this.serializer.GetType());
        }
    }
}
