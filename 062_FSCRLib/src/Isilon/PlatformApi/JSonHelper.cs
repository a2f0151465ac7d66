/*
 * Turns JSON, given as a stream or a byte array, into an XmlDocument by calling a reader factory
 * found through reflection. The constructor runs PrepareToken once to load the assemblies and
 * types named in Resources, cache two Create overloads and build default argument arrays. Each
 * conversion copies its array, fills in the caller's data and encoding, invokes the cached method
 * and loads the returned XmlReader. The byte overload also re-encodes the input and then rebuilds
 * the document from a cleaned copy of its own XML text.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using FSCRLib.Properties;

    internal class JSonHelper
    {
        private object instance;
        private MethodInfo method;
        private object[] defaultMethodParams;
        private MethodInfo secondMethod;
        private object[] secondMethodParams;
        private static Encoding iso88591 = Encoding.GetEncoding(Resources.Iso88591NameInformal);

        internal JSonHelper()
        {
            this.PrepareToken();
        }

        private void PrepareToken()
        {
            // LoadWithPartialName returns null when an assembly can't be found and GetType with
            // true throws for a missing type, so a failed lookup makes the constructor throw
            // instead of leaving a half-prepared helper.
            Type type1 = Assembly.LoadWithPartialName(Resources.SystemWebEsrsAssemblyName).GetType(Resources.JsonReaderTypeFullName, true);
            Assembly assembly = Assembly.LoadWithPartialName(Resources.WindowsBasePostfixAssemblyName);
            Type type2 = assembly.GetType(Resources.WindowsNamespaceTypeFullName, true);
            Type type3 = assembly.GetType(Resources.WindowsJsonQuotasTypeFullName, true);
            // Read from a static property, since the target is null; the value fills the third
            // slot of both argument arrays.
            object p2 = type2.GetProperty(Resources.WindowsMaxQuotasProperty).GetValue(null, null);
            this.method = type1.GetMethod(Resources.CreateMethodName, new Type[] {
        typeof (Stream),
        typeof (Encoding),
        type2,
        type3
      });
            this.defaultMethodParams = new object[] {
        null,
        null,
        p2,
        null
      };
            this.secondMethod = type1.GetMethod(Resources.CreateMethodName, new Type[] {
        typeof (byte[]),
        typeof (int),
        typeof (int),
        typeof (Encoding),
        type2,
        type3
      });
            this.secondMethodParams = new object[] {
        null,
        0,
        0,
        null,
        p2,
        null
      };
            this.instance = type1;
        }

        internal XmlDocument ConvertJsonToXml(Stream stream, Encoding encoding)
        {
            // Copying keeps the cached defaults unchanged, so one call's stream or encoding never
            // carries into the next.
            object[] parameters = new object[this.defaultMethodParams.Length];
            Array.Copy(this.defaultMethodParams, parameters, parameters.Length);
            parameters[0] = stream;
            parameters[1] = encoding;
            using (XmlReader xmlReader = (XmlReader) this.method.Invoke(this.instance, parameters))
            {
                // A null XmlResolver keeps Load from fetching external resources.
                XmlDocument doc = new XmlDocument {
                    XmlResolver = null
                };
                doc.Load(xmlReader);
                return doc;
            }
        }

        internal XmlDocument ConvertJsonToXml(byte[] bytes, Encoding encoding)
        {
            XmlReader reader;
            StringReader input;
            XmlReaderSettings settings;
            XmlReader reader2;
            object[] parameters = new object[this.secondMethodParams.Length];
            Array.Copy(this.secondMethodParams, parameters, parameters.Length);
            // The bytes are converted from the iso88591 encoding to UTF-8 first, so the count
            // passed in the third slot is the converted length, which can exceed the caller's.
            bytes = Encoding.Convert(iso88591, Encoding.UTF8, bytes);
            parameters[0] = bytes;
            parameters[1] = 0;
            parameters[2] = bytes.Length;
            parameters[3] = encoding;
            using (reader = (XmlReader) this.secondMethod.Invoke(this.instance, parameters))
            {
                XmlDocument doc;
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(reader);
                // The loaded XML text becomes UTF-8 bytes, is converted to the iso88591 encoding,
                // is decoded again as UTF-8 and passes through RemoveIncorrectXmlSymbols before
                // being parsed a second time.
                using(input = new StringReader(this.RemoveIncorrectXmlSymbols(Encoding.UTF8.GetString(Encoding.Convert(Encoding.UTF8, iso88591, Encoding.UTF8.GetBytes(doc.OuterXml)))))) 
                { 
                    // Fragment conformance and CheckCharacters set to false let the reparse accept
                    // more than one top-level node and characters outside the XML range.
                    settings = new XmlReaderSettings {
                        ConformanceLevel = ConformanceLevel.Fragment,
                        CheckCharacters = false
                    };
                    using(reader2 = XmlReader.Create(input, settings))
                    { 
                        // Load replaces what the first reader produced, so the returned document
                        // holds only the reparsed text.
                        doc.Load(reader2);
                    } //end of reader2
                } //end of input
                return doc;
            } //end of reader
        }

        private string RemoveIncorrectXmlSymbols(string xmlString)
        {
            // U+FFFE is replaced with XmlEmptyString and U+FFFF with XmlCorrectWhiteSpace; both
            // are Unicode noncharacters.
            return xmlString.Replace(char.ConvertFromUtf32(0xfffe).ToString(), Resources.XmlEmptyString).Replace(char.ConvertFromUtf32(0xffff).ToString(), Resources.XmlCorrectWhiteSpace);
        }
    }
}
