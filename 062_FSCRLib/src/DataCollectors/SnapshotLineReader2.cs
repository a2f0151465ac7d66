/*
 * Reads snapshot lines from a zip archive: each CreateInput opens the archive anew, and the
 * returned conveyer decodes the archive's first entry as UTF-8 text, one SnapshotLine per line,
 * until the end of data.
 */
using System;
using System.IO;
using System.Text;
using Ellavan.Common.Compression;
using FSCRLib.Streams.Util;

namespace FSCRLib.DataCollectors
{
	internal class SnapshotLineReader2 : IInputProvider<SnapshotWriter.SnapshotLine>
	{
		private string archivePath;

		public SnapshotLineReader2(string archivePath)
		{
			this.archivePath = archivePath;
		}

		public IDisposableInputConveyer<SnapshotWriter.SnapshotLine> CreateInput()
		{
			ZipArchiveFile zip = null;
			try
			{
				zip = new ZipArchiveFile(archivePath);
				return new DisposableInputConveyer(zip);
			}
			catch (Exception)
			{
				// If opening the entry fails, the archive is closed before rethrowing so the file
				// is not left open.
				if (zip != null)
					zip.Dispose();
				throw;
			}
		}

		sealed private class DisposableInputConveyer : DisposableInputConveyer<SnapshotWriter.SnapshotLine>
		{
			ZipArchiveFile zip;
			StreamReader sr;

			public DisposableInputConveyer(ZipArchiveFile zip)
			{
				this.zip = zip;
				this.sr = new StreamReader(zip.GetInputStream(0), System.Text.Encoding.UTF8);
			}

			public override SnapshotWriter.SnapshotLine Read()
			{
				string text = sr.ReadLine();
				if (text != null)
					return new SnapshotWriter.SnapshotLine(text);
				// Null marks the end of the entry for callers.
				return null;
			}

			protected override void Dispose(bool disposing)
			{
				// The reader is released before the archive, since it wraps a stream obtained from
				// the archive.
				if (this.sr != null) { sr.Dispose(); }
				if (this.zip != null) { zip.Dispose(); }
			}
		}
	}
}
