/*
 * Raised when a result element cannot be turned into objects. It keeps the XML element and the
 * original exception as its inner exception, and leaves the base message unset.
 */
using System;
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    internal class ResultElementParseException : Exception
    {
        private XmlElement element;

        public ResultElementParseException(XmlElement element, Exception parserException)
            : base(null, parserException)
        {
            this.element = element;
        }

        public XmlNode ResultElement
        {
            // Returns a deep copy, so callers cannot change the stored element.
            get { return this.element.Clone(); }
        }

        public override string ToString()
        {
            return Funcs.CurrentCultureFormatter("Failed to parse the result element {0}\n{1}", this.element, this.InnerException.ToString());
        }
    }
}
