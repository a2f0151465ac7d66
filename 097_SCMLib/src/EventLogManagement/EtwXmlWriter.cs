/*
 * Writes strings into a zip archive through ZipWriter. The first Write opens one entry named after
 * the target file. Flush, Close and Dispose pass straight through to the ZipWriter.
 */
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Writers;
using System.IO;

namespace SCMLib.EventLogManagement
{
	internal sealed class EtwXmlWriter : IOutputConveyer<string>
	{
		private readonly ZipWriter<string> sw;

		private bool headerIsWritten;

		public EtwXmlWriter(string fileName)
		{
			sw = new ZipWriter<string>(fileName, new StringToBinary());
		}

		public string FullFileName => sw.FullFileName;

		private void CheckHeader()
		{
			if (headerIsWritten)
			{
				return;
			}

			sw.PutEntry(Path.GetFileName(sw.FullFileName));
			headerIsWritten = true;
		}

		public void Write(string item)
		{
			CheckHeader();
			sw.Write(item);
		}

		public void Flush()
		{
			sw.Flush();
		}

		public void Close()
		{
			sw.Close();
		}

		public void Dispose()
		{
			sw?.Dispose();
		}
	}
}
