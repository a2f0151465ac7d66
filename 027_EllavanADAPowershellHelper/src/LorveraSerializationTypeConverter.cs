/*
 * Turns a PowerShell object that carries a byte array in its "ASR" property back into a value, and
 * can also make such bytes. ConvertFrom and ConvertTo both hand off to ConvertValue. When the
 * object's text ends in ".aal", ConvertValue builds an AALResult._Event from two pieces pulled out
 * of the bytes and returns it as XML text. Any other object is read back with BinaryFormatter.
 * GetSerializationData writes a base object with the same formatter.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Text;
using System.Xml.Serialization;
using Ellavan.ADA.Common.Exchange2010;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.ADA.Powershell.Helper
{
    public class LorveraSerializationTypeConverter : PSTypeConverter
    {
        public LorveraSerializationTypeConverter()
        {
        }

        /// <summary>
        /// This answers true for any input, so an unusable value is only rejected when ConvertValue
        /// throws NotSupportedException.
        /// </summary>
        public override bool CanConvertFrom(object sourceValue, Type destinationType) { return true; }

        public override object ConvertFrom(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            object result = ConvertValue(sourceValue, destinationType, formatProvider, ignoreCase);
            return result;
        }

        public override bool CanConvertTo(object sourceValue, Type destinationType) { return true; }

        public override object ConvertTo(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            object result = ConvertValue(sourceValue, destinationType, formatProvider, ignoreCase);
            return result;
        }

        private object ConvertValue(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            var sourcePSObject = sourceValue as PSObject;
            // The property is checked for null here before its Value is read below.
            if (sourcePSObject == null || sourcePSObject.Properties["ASR"] == null)
            {
                throw new NotSupportedException();
            }

            var dataObject = sourcePSObject.Properties["ASR"].Value;
            // A null Value fails this test as well and is rejected.
            if (!(dataObject is byte[]))
            {
                throw new NotSupportedException();
            }

            var dataValue = dataObject as byte[];
            object outputResult = null;
            using (var memoryStream = new MemoryStream(dataValue))
            {
                // The branch is chosen from the source object's ToString text alone;
                // destinationType plays no part.
                if (sourceValue.ToString().EndsWith(".aal"))
                {
                    var dataEvent = DataExtractor.ExtractData(ResourceStrings.GetString(-1299022805), dataValue);
                    var dataEntry = DataExtractor.ExtractData(ResourceStrings.GetString(-1299022752), dataValue);

                    var eventEntry = new AALResult._Event();
                    // Defaults come from the source object first, and then UpdateEvent applies the
                    // two extracted pieces.
                    DataExtractor.FillDefaultValue(sourceValue, eventEntry);
                    DataExtractor.UpdateEvent(eventEntry, dataEvent, dataEntry);

                    var outputData = new StringWriter();
                    var eventSerializer = new XmlSerializer(typeof(AALResult._Event));
                    eventSerializer.Serialize(outputData, eventEntry);
                    string outputText = outputData.ToString();
                    // Text is cut only when it starts with this prefix; everything up to the found
                    // marker, plus two more characters, is dropped, so a marker at index 38 keeps
                    // Substring(40). If no marker is found, the whole text is kept.
                    if (outputText.StartsWith(ResourceStrings.GetString(-1299022660)))
                    {
                        int headerEnd = outputText.IndexOf(ResourceStrings.GetString(-1299022697));
                        if (headerEnd >= 0)
                        {
                            outputText = outputText.Substring(headerEnd + 2);
                        }
                    }
                    outputResult = outputText;
                }
                else
                {
                    var bformatter = new BinaryFormatter();
                    // The result is whatever object the bytes hold; it is not checked against
                    // destinationType.
                    outputResult = bformatter.Deserialize(memoryStream);
                }
            }

            return outputResult;
        }

        /// <summary>
        /// Returns the bytes as object; the catch rethrows, so serialization errors reach the
        /// caller unchanged.
        /// </summary>
        public static object GetSerializationData(PSObject psObject)
        {
            byte[] buffer = null;
            try
            {
                using (var dataStream = new MemoryStream())
                {
                    var bformatter = new BinaryFormatter();
                    bformatter.Serialize(dataStream, psObject.BaseObject);
                    buffer = dataStream.ToArray();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return buffer;
        }
    }
}
