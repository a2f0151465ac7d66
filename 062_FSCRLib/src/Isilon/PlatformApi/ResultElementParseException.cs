/*
 * Wraps an exception raised while parsing a result element and keeps the element so that ToString
 * can show it with the inner exception.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Xml;
    using FSCRLib.Properties;

    internal class ResultElementParseException : Exception
    {
        private XmlElement resultElement;

        public ResultElementParseException(XmlElement resultElement, Exception ex) : base(null, ex)
        {
            this.resultElement = resultElement;
        }

        public XmlNode ResultElement
        {
            get
            {
                // Clone makes a deep copy, so callers can't change the stored element.
                return this.resultElement.Clone();
            }
        }

        public override string ToString()
        {
            return Funcs.CurrentCultureFormatter(Resources.ResultParseExceptionMessage, this.resultElement, this.InnerException.ToString());
        }
    }
}
