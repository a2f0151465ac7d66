/*
 * Writes items of T one by one into a single zip entry, serializing each with BinarySerializer and
 * counting them. The ZipWriter is created lazily by the first Write, Flush or Close, so the file
 * appears only then. Close on an unused accumulator still creates the file with an empty entry.
 * Dispose(true) just calls Close.
 */
using System;
using System.Collections.Generic;

using FSCRLib.Streams.Util.Writers;
using System.IO;

namespace FSCRLib.Streams.Util
{
	public class Accumulator<T>: IAccumulator<T>
	{
		public Accumulator(string fullFileName, bool includeVersionData)
		{
			this.fullFileName = fullFileName;
			this.includeVersionData = includeVersionData;
		}

		private void EnsureStarted()
		{
			if(started)
				return;
			
			// The single entry is named after the file itself, so users.dat holds one entry called
			// users.dat.
			writer = new ZipWriter<T>(fullFileName, new BinarySerializer<T>(includeVersionData));
			writer.PutEntry(Path.GetFileName(fullFileName));
			started = true;
		}

		public string FileName
		{
			get
			{
				return Path.GetFileName(FullFileName);
			}
		}

		public string FullFileName
		{
			get
			{
				return fullFileName;
			}
		}
	
		public int Count
		{
			get
			{
				return count;
			}
		}

		public void Close()
		{
			EnsureStarted();
			writer.Close();
		}

		public void WriteRange(IEnumerable<T> list)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			foreach (T item in list)
			{
				Write(item);
			}
		}
	
		public virtual void Write(T t)
		{
			EnsureStarted();
			writer.Write(t);
			// Incremented after the writer accepts the item, so Count is the number of items
			// handed to it.
			++count;
		}

		public void Flush()
		{
			EnsureStarted();
			writer.Flush();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
			}
		}

		private bool includeVersionData;
		private ZipWriter<T> writer;
		private bool started;
		private string fullFileName;
		protected int count;
	}
}
