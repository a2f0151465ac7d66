/*
 * Reads event XML back out of a zipped file. Each Read on the inner conveyer returns the outer XML
 * of the next Event element in the entry stream. It returns null when no further Event element
 * starts or when the XML is cut short.
 */
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Readers;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace SCMLib.EventLogManagement
{
	internal class EtwZipXmlReader : ZipReader<string>
	{
		public EtwZipXmlReader(string fileName)
			: base(fileName, new StringDeserializer())
		{
		}

		private sealed class StringDeserializer : IBinarySerializer2<string>, IBinaryProvider<string>
		{
			public IDisposableInputConveyer<string> GetInputConveyer(Stream stream)
			{
				return new SubStringDeserializer(stream);
			}

			public byte[] ToByteArray(string item)
			{
				throw new NotSupportedException();
			}

			internal sealed class SubStringDeserializer : DisposableInputConveyer<string>
			{
				private readonly Stream stream;

				private StreamReader sr;

				private XmlReader xmlReader;

				private bool init;

				public SubStringDeserializer(Stream stream)
				{
					this.stream = stream;
				}

				private void CheckInit()
				{
					if (init)
					{
						return;
					}

					sr = new StreamReader(stream, Encoding.UTF8);
					// Fragment conformance allows many top-level Event elements in one stream; no
					// resolver is used and character checking is off.
					var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, XmlResolver = null, CheckCharacters = false };
					xmlReader = XmlReader.Create(sr, settings);
					init = true;
				}

				public override string Read()
				{
					CheckInit();
					// IsStartElement first skips whitespace and other non-content nodes, so a
					// non-Event element or the end of the data ends reading with null.
					if (!xmlReader.IsStartElement("Event"))
					{
						return null;
					}

					try
					{
						return xmlReader.ReadOuterXml();
					}
					catch (XmlException e)
					{
						Tracer.TraceFormatInfo("Detected truncated ETL file {0}, XmlException:{1}, XmlReader.EOF={2}, StreamReader.EndOfStream={3}",
							(sr.BaseStream is FileStream fs) ? fs.Name : sr.BaseStream.ToString(), e, xmlReader.EOF, sr.EndOfStream);
						return null;
					}
				}

				protected override void Dispose(bool disposing)
				{
					sr?.Dispose();
				}
			}
		}
	}
}
