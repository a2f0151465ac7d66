/*
 * Reads FsEvent items from a list of stored changes files, one file after another, as a single
 * sequence. GetEnumerator gives a private ChangesEnumerator its own copy of the file list and
 * storeDir. That enumerator opens one file at a time with a reader chosen by the entry's FileType,
 * reads it to the end, disposes it and moves to the next entry. The list is copied both in the
 * constructors and in each enumerator, so each enumeration keeps its own position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FSCRLib.DatabaseManagement;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerSessions;

using Tracer = Ellavan.Utils.Tracer;
using Funcs = Ellavan.Utils.Functions;

namespace FSCRLib.Streams.Util.Readers
{
	/// <summary>
	/// Read all archieved changes files from remote computer's storage.
	/// </summary>
	public class ChangesFileReader : IReader<FsEvent>
	{

		/// <summary>
		/// Path to the directory holding the changes files
		/// </summary>
		private string storeDir;

		private List<ChangesFile> fileNames = new List<ChangesFile>();

		//
		// constructors

		public ChangesFileReader(ChangesFile fileName, string storeDir)
		{
			this.fileNames.Add(fileName);
			this.storeDir = storeDir;
		}

		public ChangesFileReader(ICollection<ChangesFile> fileList, string storeDir)
		{
			this.fileNames.AddRange(fileList);
			this.storeDir = storeDir;
		}

		#region IReader<FsEvent> Members

		public IEnumerator<FsEvent> GetEnumerator()
		{
			return new ChangesEnumerator(this.fileNames, this.storeDir);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion



		private sealed class ChangesEnumerator : IEnumerator<FsEvent>
		{
			/// <summary>
			/// Index of the entry that is open now. The value -1 means none has been opened yet, so
			/// the first NextChangesFile call moves to entry 0.
			/// </summary>
			private int currentFileIndex = -1;
			private List<ChangesFile> fileNames = new List<ChangesFile>();
			private string storeDir;

			private ChangesFile currentFile = null;
			private bool isInited = false;

			private FsEvent current;
			public FsEvent Current { get { return current; } }
			object IEnumerator.Current { get { return current; } }

			private IEnumerator<FsEvent> reader;

			public ChangesEnumerator(ICollection<ChangesFile> fileNames, string storeDir)
			{
				this.fileNames.AddRange(fileNames);
				this.storeDir = storeDir;
			}

			public void Init()
			{
				if (!this.isInited)
				{
					NextChangesFile();
					this.isInited = true;
				}
			}

			private bool NextChangesFile()
			{
				_Clear();

				// Stops after the last entry: with 3 entries, index 2 returns false here, after
				// _Clear has already disposed the previous reader.
				if (currentFileIndex < fileNames.Count - 1)
				{
					currentFileIndex++;
					this.currentFile = fileNames[currentFileIndex];
				}
				else
				{
					return false;
				}

				// A null entry or an unknown FileType returns false, which ends the current
				// MoveNext call with false.
				if (currentFile == null)
					return false;

				string fileName = Funcs.Combine(storeDir, currentFile.FileName);

				if (currentFile.FileType == (int)ChangesFileTypes.Raw)
					reader = new RawChangeReader(fileName).GetEnumerator();

				else if (currentFile.FileType == (int)ChangesFileTypes.Zip)
					reader = new ZipFSObjReader(fileName).GetEnumerator();

				else if (currentFile.FileType == (int)ChangesFileTypes.LongTerm)
					reader = new FsEventLongTermReader(fileName).GetEnumerator();
				else
				{
					Tracer.TraceFormatInfo("ChangesFile::FileType ({0}) is unknown", currentFile.FileType);
					return false; // Unknown FileType
				} // if

				return true;
			}

			private void _Clear()
			{
				this.currentFile = null;

				if (reader != null)
				{
					reader.Dispose();
					reader = null;
				}
			}

			/// <summary>
			/// Puts the enumerator back in its unstarted state, so a later MoveNext begins again
			/// from the first entry.
			/// </summary>
			public void Cleanup()
			{
				_Clear();
				this.currentFileIndex = -1;
				this.isInited = false;
			}

			//////////////////////////////////////////////////////////////////////////

			public void Reset()
			{
			}

			public bool MoveNext()
			{
				// Init ignores whether a reader was opened. If the first entry gives none, reader
				// stays null and the loop below moves on to the next entry.
				Init();

				do
				{
					if (reader != null && reader.MoveNext())
					{
						current = reader.Current;
						return true;
					}
				}
				while (NextChangesFile());

				return false;
			}

			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				if (disposing)
				{
					Cleanup();
				}
			}
			#endregion
		}
	}
}
