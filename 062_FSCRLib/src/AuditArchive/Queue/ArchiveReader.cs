/*
 * Reads typed items back from one numbered archive file inside archiveDir. The file name comes
 * from ArchiveWriter.ConstructName, so a reader and a writer given the same id agree on the file.
 * The zip reader is created lazily under a lock on the first CreateInput call and is shared by
 * every input created afterwards.
 */
using FSCRLib.Streams.Util;
using System;
using System.Threading;

namespace FSCRLib.AuditArchive.Queue
{
	internal class ArchiveReader<T> : IInputProvider<T>
	{
		private Streams.Util.Readers.ZipReader2<T> reader;
		private string archiveDir;
		private IBinarySerializer2<T> serializer;
		private long skip;
		private string filePath;
		private int archiveId;
		private bool initialized;
		private object syncRoot = new object();

		public ArchiveReader(string archiveDir, int id, IBinarySerializer2<T> serializer, long skip)
		{
			// Archive ids start at 1, so zero or a negative id is rejected here.
			if (id < 1)
				throw new ArgumentOutOfRangeException(v.mv(912389051), id, v.mv(912389036));

			archiveId = id;
			this.archiveDir = archiveDir;
			this.serializer = serializer;
			this.skip = skip;
			filePath = Funcs.Combine(archiveDir, new string[] { ArchiveWriter.ConstructName(id) });
		}

		public string FilePath => 
			filePath;

		public int ArchiveId => 
			archiveId;

		private void EnsureInitialized()
		{
			var lockObj = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObj, ref lockTaken);
				if (initialized)
					return;

				// The file path reaches ZipReader2 only on the first CreateInput call, not in the
				// constructor.
				reader = new Streams.Util.Readers.ZipReader2<T>(filePath, serializer);
				initialized = true;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(lockObj);
			}
		}

		public IDisposableInputConveyer<T> CreateInput()
		{
			EnsureInitialized();
			var inpCnv = new Streams.Util.Readers.ReaderToConveyer<T>(reader).CreateInput();
			// Already-handled items are dropped by reading and discarding them. For example, skip
			// = 3 consumes the first three items, and skip ≤ 0 consumes none.
			for (int i = 0; i < skip; i++)
				inpCnv.Read();

			return inpCnv;
		}
	}
}
