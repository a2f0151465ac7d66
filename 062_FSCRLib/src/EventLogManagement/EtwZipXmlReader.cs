/*
 * Zip-based event reader whose nested serializer turns each entry's stream into event strings
 * through EtwXmlReader.ReadEvents, without root wrapping or invalid indexes; converting strings
 * back to bytes is not supported.
 */
using System;
using System.IO;
using FSCRLib.DataCollectors;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;

namespace FSCRLib.EventLogManagement
{
    internal class EtwZipXmlReader : ZipReader2<string>
    {
        private sealed class zipXmlReader : IBinarySerializer2<string>
        {
            public IDisposableInputConveyer<string> GetInputConveyer(Stream stream)
            {
                return EtwXmlReader.ReadEvents(stream, false, new System.Collections.Generic.List<int>());
            }

            public byte[] ToByteArray(string instance)
            {
                throw new NotSupportedException();
            }
        }
    }
}
