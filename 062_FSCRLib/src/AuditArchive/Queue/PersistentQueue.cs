/*
 * Keeps a persistent first-in-first-out queue of serialized T items in a SQLite database. Older
 * records spill into numbered archive files when the database file grows past a size limit or the
 * record numbering range fills. The data table holds records numbered in a wrapping range that
 * starts at the meta first_index. The meta table also holds the record count and a committed
 * reader position (reader_file, reader_offset), and the archive table maps archive numbers to
 * record counts, with row 0 standing for the database itself. Readers call TryReadNext, advance an
 * in-memory position with IncrementReaderPosition, and persist it with CommitReaderPosition, after
 * which DeleteReadArchives and DeleteReadRecordsFromDb drop what lies before it. Most entry points
 * first call InitializeDb, and most operations hold the pool's reader or writer lock while they
 * run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using FSCRLib.ServerSessions;
using FSCRLib.SQLiteWrappers;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;

namespace FSCRLib.AuditArchive.Queue
{
	/// <summary>
	/// Owns a connection pool, a vacuum helper and a temporary directory cleaner, and Dispose
	/// releases the pool and the cleaner; the only constructor is private.
	/// </summary>
	internal class PersistentQueue<T> : IDisposable
	{
		#region Nested types

		/// <summary>
		/// Read by the constructor: OverwritePolicy and MaxDbFileSize are copied into the queue's
		/// fields, and the whole object is passed on to the queue built by RestoreMaxIndex.
		/// </summary>
		public class QueueOptions
		{
			private long maxDbRecords = long.MaxValue;
			/// <summary>
			/// 10485760 bytes is 10 MiB; PutRecord compares the page-based database size against
			/// it.
			/// </summary>
			private long maxDbFileSize = 10485760;
			private OverwritePolicyType overwritePolicy = OverwritePolicyType.Archive;

			public long MaxDbRecords
			{
				get { return maxDbRecords; }
				set { maxDbRecords = value; }
			}

			public long MaxDbFileSize
			{
				get { return maxDbFileSize; }
				set { maxDbFileSize = value; }
			}

			public OverwritePolicyType OverwritePolicy
			{
				get { return overwritePolicy; }
				set { overwritePolicy = value; }
			}

			public object Clone()
			{
				// All three fields are value types, so the shallow copy shares no state with the
				// original.
				return MemberwiseClone();
			}
		}

		/// <summary>
		/// Each member selects one row of the meta table; SetMetaValue and ReadMetaValue map it to
		/// the row's name.
		/// </summary>
		enum MetaIndex
		{
			FirstIndex,
			ReaderOffset,
			ReaderFile,
			RecordCount
		}

		/// <summary>
		/// Uncommitted reading progress, kept relative to the committed meta position. FileIndex
		/// counts archives stepped past the committed reader file, and Offset counts records
		/// consumed in the file reached; GetReaderPosition turns this into an absolute archive
		/// number and offset.
		/// </summary>
		private struct ReaderPosition
		{
			private int fileIndex;
			private long offset;

			public int FileIndex
			{
				get { return fileIndex; }
				set { fileIndex = value; }
			}

			public long Offset
			{
				get { return offset; }
				set { offset = value; }
			}
		}

		#endregion

		/// <summary>
		/// Cleans up the queue's temporary directory, which holds archives being written, range
		/// databases and restore copies.
		/// </summary>
		private TempPathCleaner tempPath;

		private string dir;

		private string tempDir;
		private IServerErrorListener errorListener;
		private DbConnectionSettings dbSettings;
		private IConnectionProvider connectionProvider;
		private ConnectionPool2 connectionPool;
		private QueueOptions options;
		private bool initialized;

		private long maxDbFileSize;
		private long maxDbRecords;

		/// <summary>
		/// Reset to zero by InitializeDb and by CommitReaderPosition, so it only ever holds
		/// progress since the last commit.
		/// </summary>
		private ReaderPosition readerPosition;
		private VacuumCleaner vacuumCleaner;
		private readonly BinarySerializer2<T> serializer = new BinarySerializer2<T>(false);
		/// <summary>
		/// Wait limit for every reader or writer lock taken on the pool; exposed through
		/// RwlTimeout.
		/// </summary>
		private TimeSpan timeout = TimeSpan.FromHours(1);
		private readonly object syncObject = new object();
		/// <summary>
		/// How many InitializeDb tries run before the last exception is rethrown; the restore queue
		/// is built with 0, so its first failure is rethrown.
		/// </summary>
		private int dbInitRepeatAttemptCount = 1;
		/// <summary>
		/// Record numbers wrap inside the range minDbRecordNumber..maxDbRecordNumber; RestrictIndex
		/// and ConstructSqlCondition rely on these bounds.
		/// </summary>
		private readonly long minDbRecordNumber = 1;
		private readonly long maxDbRecordNumber = long.MaxValue;
		private OverwritePolicyType overwritePolicy = OverwritePolicyType.Archive;
		/// <summary>
		/// Smallest batch TryReadNext accepts from the database; with 1, any unread record there
		/// yields a provider.
		/// </summary>
		private long minReadCount = 1;

		/// <summary>
		/// Ratio handed to VacuumCleaner.Clean after records have been archived or deleted.
		/// </summary>
		private double destinationPageRatio = 0.9;

		private PersistentQueue(string aDir, QueueOptions aOptions, IServerErrorListener aErrorListener,
		                        int aDbInitRepeatAttemptCount, bool aOptimized)
		{
			dir = aDir;
			errorListener = aErrorListener;
			options = aOptions;
			dbInitRepeatAttemptCount = aDbInitRepeatAttemptCount;

			overwritePolicy = aOptions.OverwritePolicy;

			maxDbFileSize = aOptions.MaxDbFileSize;

			// A leftover temp file or directory of the same name is removed first; a failure to
			// remove it is only traced, and the directory is then created again.
			var refTempDir = Funcs.Combine(aDir, CONS.RACK + ".tmp");
			try
			{
				if (File.Exists(refTempDir))
					File.Delete(refTempDir);

				if (Directory.Exists(refTempDir))
					Directory.Delete(refTempDir, true);
			}
			catch (Exception exc)
			{
				Tracer.TraceFormatInfo("PersistentQueue failed delete RACK {0} : {1}", refTempDir, exc);
			}

			tempPath = new TempPathCleaner(refTempDir);
			Directory.CreateDirectory(tempPath.TempDir);
			tempDir = tempPath.TempDir;

			// The optimized settings turn the journal off; RestoreMaxIndex passes true for its
			// rebuilt copy.
			if (aOptimized)
				dbSettings = GetOptimizedDbSettings(Funcs.Combine(aDir, CONS.QUEUE));

			else
				dbSettings = GetStadardDbSettings(Funcs.Combine(aDir, CONS.QUEUE));
			connectionProvider = new CustomConnectionProvider(dbSettings);
			connectionPool = new ConnectionPool2(connectionProvider);
			vacuumCleaner = new VacuumCleaner(dbSettings);

			// Size of the numbering range: long.MaxValue - 1 + 1 = long.MaxValue, so InsertRecord
			// applies the overwrite policy only when every number is in use.
			maxDbRecords = CalculateMaxDbRecords();
		}

		public TimeSpan RwlTimeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		#region Db init

		/// <summary>
		/// Write-ahead journal, largest page size and synchronous off; the optimized variant below
		/// differs only in having no journal.
		/// </summary>
		private DbConnectionSettings GetStadardDbSettings(string aFilePath)
		{
			var settings = new DbConnectionSettings(aFilePath);
			settings.SetPragma(CONS.JOURNAL_MODE, CONS.WAL);
			settings.SetPragma(CONS.PAGE_SIZE, CONS.MAX_PAGE_SIZE);
			settings.SetPragma(CONS.SYNCHRONOUS, CONS.OFF);
			return settings;
		}

		private DbConnectionSettings GetOptimizedDbSettings(string aFilePath)
		{
			var settings = new DbConnectionSettings(aFilePath);
			settings.SetPragma(CONS.JOURNAL_MODE, CONS.OFF);
			settings.SetPragma(CONS.PAGE_SIZE, CONS.MAX_PAGE_SIZE);
			settings.SetPragma(CONS.SYNCHRONOUS, CONS.OFF);
			return settings;
		}

		/// <summary>
		/// Drops uncommitted progress, so the next read starts again from the committed meta
		/// position.
		/// </summary>
		private void ResetReaderPosition()
		{
			readerPosition.FileIndex = 0;
			readerPosition.Offset = 0;
		}

		/// <summary>
		/// Runs once per open period: the initialized flag is checked and set under syncObject, and
		/// Close clears it so the next call repeats the whole sequence.
		/// </summary>
		private void InitializeDb()
		{
			lock (syncObject)
			{
				if (initialized)
					return;

				// Each failed try is reported; the last allowed one is rethrown, and earlier ones
				// attempt a rebuild before looping. Example: with a count of 3, failures on tries
				// 1 and 2 each trigger RestoreMaxIndex, and a third failure is rethrown.
				var attempt = 0;
				while (true)
				{
					attempt++;

					try
					{
						Tracer.TraceFormatInfo("# initializing...");

						using (var connection = connectionProvider.CreateConnection())
						{
							// Archive row 0 stands for the database itself, so GetArchiveList
							// always contains key 0 and GenerateIndex always has a maximum to
							// build on; insert or ignore lets reruns keep existing rows.
							using (var command =
								new SQLiteCommand(
									@"create table if not exists archive (num integer primary key autoincrement, path text not null, records integer not null); insert or ignore into archive (num, path, records) values (0, '', 0)",
									connection))
								command.ExecuteNonQuery();

							using (var command =
								new SQLiteCommand(
									@"create table if not exists meta (name text primary key, value text)", connection))
								command.ExecuteNonQuery();

							// Defaults describe an empty database with the reader at offset 0 of
							// file 0, which is the database.
							using (var command =
								new SQLiteCommand(
									@"insert or ignore into meta (name, value) values ('first_index', 0), ('reader_offset', 0), ('reader_file', 0), ('record_count', 0)",
									connection))
								command.ExecuteNonQuery();

							using (var command =
								new SQLiteCommand(@"create table if not exists data (num integer primary key, content blob)", connection))
								command.ExecuteNonQuery();

							using (var command =
								new SQLiteCommand(@"create table if not exists blacklist (num integer not null)", connection))
								command.ExecuteNonQuery();
						}

						// Progress not committed before a Close is discarded on re-initialization.
						ResetReaderPosition();

						Tracer.TraceFormatInfo("# successfully initialized.");
						// A failed check throws into the catch below, exactly like a failed create
						// statement.
						CheckConsistency();
						Tracer.TraceFormatInfo("# consistency OK.");
						break;
					}
					catch (Exception ex)
					{
						var errorMessage = Properties.Resources.AuditCoreWriteActivityRecordsError;

						Tracer.TraceFormatInfo("# failed: {0}", ex);
						errorListener.Add(new Error(SeverityLevel.Error, errorListener.ServerName,
						                            Funcs.CurrentCultureFormatter(errorMessage, ex.Message)));

						if (attempt >= dbInitRepeatAttemptCount)
							throw;

						// If the rebuild also fails, the pool is closed and the database file is
						// moved aside, so the next try creates an empty database.
						try
						{
							Tracer.TraceFormatInfo("# restoring...");
							RestoreMaxIndex();
						}
						catch (Exception ex2)
						{
							errorMessage = Properties.Resources.AuditCoreWriteActivityRecordsError;
							Tracer.TraceFormatInfo("# cannot restore: {0}", ex2);
							errorListener.Add(new Error(SeverityLevel.Error, errorListener.ServerName,
							                            Funcs.CurrentCultureFormatter(errorMessage, ex2.Message)));

							connectionPool.Close();
							MoveToInvalidDir(dbSettings.FilePath);
						}
					}
				}

				// Reached only after a successful try; a rethrow leaves the flag false, so the
				// next caller tries again.
				initialized = true;
			}
		}

		/// <summary>
		/// Rewrites the database into a journal-less copy named with a _copy suffix, then replaces
		/// the original file with it.
		/// </summary>
		private void CopyDbWithoutWal()
		{
			var dbSetting = new DbConnectionSettings(Funcs.Formatter("{0}_copy", dbSettings.FilePath));
			dbSetting.SetPragma(CONS.JOURNAL_MODE, CONS.OFF);

			IConnectionProvider destProvider = new CustomConnectionProvider(dbSetting);

			SQLiteConnection srcConnection = null;
			SQLiteConnection destConnection = null;

			try
			{
				srcConnection = connectionProvider.CreateConnection();
				destConnection = destProvider.CreateConnection();

				// A page count of -1 copies every page in one step, and 1000 is the retry wait in
				// milliseconds while the source is busy.
				srcConnection.BackupDatabase(destConnection, CONS.ATTACHED_DB, CONS.ATTACHED_DB, -1, null, 1000);
			}
			finally
			{
				if (srcConnection != null)
					srcConnection.Dispose();

				if (destConnection != null)
					destConnection.Dispose();
			}

			// Both connections are disposed in the finally block above, before the original file
			// is deleted and replaced.
			File.Delete(dbSettings.FilePath);
			File.Move(dbSetting.FilePath, dbSettings.FilePath);
		}

		/// <summary>
		/// Salvages whatever can still be read from the current database into a fresh one under a
		/// random restore directory, then swaps the files.
		/// </summary>
		private void RestoreMaxIndex()
		{
			var restoreDir = Funcs.Combine(tempDir, Funcs.Formatter("restore-{0}", Path.GetRandomFileName()));
			Funcs.CreateDirectory(restoreDir);

			PersistentQueue<T> queueT = null;
			ILockInfo lockInfo = null;

			try
			{
				// The reader lock on the damaged pool is held for the whole salvage.
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				queueT = new PersistentQueue<T>(restoreDir, options, errorListener, 0, true);
				queueT.InitializeDb();

				int numInBase = 0;

				try
				{
					// PutRecord numbers the salvaged records again from 1, in ascending order of
					// their old numbers.
					foreach (var binRecord in GetBinRecords(500))
					{
						queueT.PutRecord(binRecord.Data);
						numInBase++;
					}

					Tracer.TraceFormatInfo("# restored records in base: {0}", numInBase);
				}
				catch (Exception exc)
				{
					// Each salvage step catches its own failure, so a broken data table still
					// leaves the archive list and the reader position to be copied.
					Tracer.TraceFormatInfo("# catch repare data table: {0} {1}", exc, numInBase);
				}

				numInBase = 0;

				try
				{
					foreach (var pair in GetArchiveHasRecords())
					{
						// Row 0 already exists in the copy from its own initialization.
						if (pair.Key != 0)
						{
							queueT.AddArchiveFile(pair.Key, pair.Value);
							numInBase++;
						}
					}

					Tracer.TraceFormatInfo("# restored archive list in base: {0}", numInBase);
				}
				catch (Exception exc2)
				{
					Tracer.TraceFormatInfo("# catch restore archive file table: {0} {1}", exc2, numInBase);
				}

				try
				{
					// The reader file is carried over only if it is in the rebuilt archive list,
					// and its offset only if it does not exceed that file's record count; anything
					// not carried over keeps the copy's default of 0.
					var readerFileNum = (int)GetMetaValue(MetaIndex.ReaderFile);
					if (queueT.GetArchiveHasRecords().ContainsKey(readerFileNum))
					{
						queueT.SetMetaValue(MetaIndex.ReaderFile, readerFileNum);

						var readerOffset = GetMetaValue(MetaIndex.ReaderOffset);

						if (readerFileNum == 0)
						{
							if (queueT.GetMetaValue(MetaIndex.RecordCount) >= readerOffset)
								queueT.SetMetaValue(MetaIndex.ReaderOffset, readerOffset);
						}
						else if (queueT.GetArchiveHasRecords()[readerFileNum] >= readerOffset)
							queueT.SetMetaValue(MetaIndex.ReaderOffset, readerOffset);
					}
				}
				catch (Exception exc2)
				{
					Tracer.TraceFormatInfo("# restore maxfileindex to reader file = {0}", exc2);
				}

				try
				{
					// The copy must pass the same checks before it replaces the original file, and
					// the pool is closed first so the original can be deleted.
					queueT.CheckConsistency();
					queueT.Close();

					connectionPool.Close();

					File.Delete(dbSettings.FilePath);
					Tracer.TraceFormatInfo("# rename db: {0} -> {1}", queueT.dbSettings.FilePath, dbSettings.FilePath);
					File.Move(queueT.dbSettings.FilePath, dbSettings.FilePath);
				}
				catch (Exception)
				{
					throw;
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();

				if (queueT != null)
					queueT.Dispose();
			}
		}

		#endregion

		/// <summary>
		/// Throws InvalidOperationException on any of three mismatches: the meta record count
		/// differs from the data row count, a reader inside the database points past the count, or
		/// first_index lies outside the numbering range while records exist.
		/// </summary>
		private void CheckConsistency()
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				long firstIndex = GetMetaValue(MetaIndex.FirstIndex);
				long recordCount = GetMetaValue(MetaIndex.RecordCount);
				long readerOffset = GetMetaValue(MetaIndex.ReaderOffset);
				long readerFileNum = GetMetaValue(MetaIndex.ReaderFile);
				long maxEntryNum = GetDbTableCount();

				if (recordCount != maxEntryNum)
				{
					Tracer.TraceFormatInfo("# fail: meta has {0} records, base has {1}", recordCount, maxEntryNum);
					throw new InvalidOperationException();
				}

				if (readerFileNum == 0 && readerOffset > recordCount)
				{
					Tracer.TraceFormatInfo("# fail: ReaderOffset {0} RecordCount {1}", readerOffset, recordCount);
					throw new InvalidOperationException();
				}

				if (recordCount > 0)
				{
					if (firstIndex > maxDbRecordNumber || firstIndex < minDbRecordNumber)
					{
						Tracer.TraceFormatInfo("# fail: FirstIndex {0} min {1} max {2}", firstIndex, minDbRecordNumber, maxDbRecordNumber);
						throw new InvalidOperationException();
					}
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Counts rows in the data table; CheckConsistency and CheckRecordCount compare it with the
		/// meta record count.
		/// </summary>
		private long GetDbTableCount()
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);
				return (long)connectionPool.GetSqlCommand(Funcs.Formatter("select count(*) from {0}", "data")).ExecuteScalar();
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Size in bytes is pages times page size; for example, 2560 pages of 4096 bytes give
		/// 10485760, exactly the default limit.
		/// </summary>
		private long GetDbFileSize()
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				var pageCount = (long)connectionPool.GetSqlCommand("PRAGMA page_count").ExecuteScalar();
				var pageSize = (long)connectionPool.GetSqlCommand("PRAGMA page_size").ExecuteScalar();

				return pageCount * pageSize;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		private long CalculateMaxDbRecords()
		{
			return maxDbRecordNumber - minDbRecordNumber + 1;
		}

		public long MaxDbFileSize
		{
			get { return maxDbFileSize; }
		}

		private long GetMaxDbRecords()
		{
			return maxDbRecords;
		}

		/// <summary>
		/// Returns one more than the highest archive number; keys {0, 3, 4} give 5, and with only
		/// row 0 the first archive gets 1.
		/// </summary>
		private int GenerateIndex()
		{
			var list = new List<int>(GetArchiveHasRecords().Keys);
			list.Sort();
			return list[list.Count - 1] + 1;
		}

		/// <summary>
		/// Archives are read in ascending number order, followed by the database.
		/// </summary>
		private int GetNextIndex(int aIndex)
		{
			var list = new List<int>(GetArchiveHasRecords().Keys);
			list.Sort();

			var first = list.IndexOf(aIndex);

			// The database comes last in reading order, so it has no successor; after the highest
			// archive the result is 0, meaning the database.
			if (aIndex == 0)
				return 0;

			// A number missing from the list makes IndexOf return -1, so list[0] is returned,
			// which is 0 from the row created at initialization.
			return first != list.Count - 1 ? list[first + 1] : 0;
		}

		private IDictionary<int, long> GetArchiveHasRecords()
		{
			return GetArchiveList();
		}

		/// <summary>
		/// Gets the list of archive files in form { file_num -> entry_count}.
		/// </summary>
		private IDictionary<int, long> GetArchiveList()
		{
			var result = new Dictionary<int, long>();
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				using (var reader = connectionPool.GetSqlCommand(@"select num, records from archive order by num").ExecuteReader())
					while (true)
					{
						// Walks every result set the reader exposes, not only the first.
						while (reader.Read())
						{
							result.Add(reader.GetInt32(0), reader.GetInt64(1));
						}

						if (!reader.NextResult())
							break;
					}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}

			return result;
		}

		/// <summary>
		/// Adds increment to value inside the wrapping range. Example: increment 3 and value 5 give
		/// 8. For value = long.MaxValue - 2 and increment 5, diff is 2, so the result wraps to 1 +
		/// (5 - 2) = 4.
		/// </summary>
		private long RestrictIndex(long increment, long value)
		{
			var diff = maxDbRecordNumber - value;

			if (diff > increment)
				return increment + value;

			return minDbRecordNumber + (increment - (maxDbRecordNumber - value));
		}

		/// <summary>
		/// The path column is left empty, because archive files are found by number through
		/// ArchiveWriter.ConstructName. Returns the number of inserted rows, and a repeated number
		/// violates the primary key.
		/// </summary>
		private int AddArchiveFile(int num, long count)
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				var command = connectionPool.GetSqlCommand("insert into archive (num, path, records) values (@num, '', @count)");
				command.Parameters.Add(new SQLiteParameter("num", num));
				command.Parameters.Add(new SQLiteParameter("count", count));

				var result = command.ExecuteNonQuery();

				return result;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Drops read archives, then read database rows, then vacuums, all under one writer lock.
		/// </summary>
		internal void DeleteReadAndClean()
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				DeleteReadArchives();
				DeleteReadRecordsFromDb();
				Optimize(destinationPageRatio);
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Removes every archive numbered below the reader file, or every archive when the reader
		/// is in the database. Example: reader file 5 with archives {0, 3, 5, 7} removes only 3.
		/// </summary>
		internal void DeleteReadArchives()
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				long readerFileNum = GetMetaValue(MetaIndex.ReaderFile);
				// The loop runs over a newly built dictionary, so removing rows inside it does not
				// disturb the enumeration.
				foreach (var num in GetArchiveHasRecords().Keys)
				{
					if (num != 0)
						if (num < readerFileNum || readerFileNum == 0)
							RemoveArchive(num);
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for row 0 or a number that is not listed; the check
		/// and the delete run in one transaction.
		/// </summary>
		private void RemoveArchive(int num)
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				using (var transaction = connectionPool.BeginTransaction())
				{
					if (!GetArchiveHasRecords().ContainsKey(num) || num == 0)
						throw new ArgumentOutOfRangeException();

					var deleteCommand = connectionPool.GetSqlCommand("delete from archive where num=@num");
					deleteCommand.Parameters.Add(new SQLiteParameter("num", num));
					deleteCommand.ExecuteNonQuery();
					transaction.Commit();
				}

				// The file is deleted only after the row removal commits, and a file that is
				// already gone is skipped.
				var fileName = Funcs.Combine(dir, ArchiveWriter.ConstructName(num));

				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		#region Records

		/// <summary>
		/// Yields every data row in number order. Because this is an iterator, the reader lock is
		/// held until enumeration ends or the enumerator is disposed.
		/// </summary>
		private IEnumerable<BinaryRecord> GetBinRecords(long limitStep)
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				var command = connectionPool.GetSqlCommand("select num, content from data order by num");
				using (var reader = command.ExecuteReader())
					while (true)
					{
						if (reader.Read())
						{
							var recordNum = Convert.ToInt64(reader.GetValue(0));
							var data = (byte[])reader.GetValue(1);
							yield return new BinaryRecord(recordNum, data);
						}

						else if (!reader.NextResult())
							break;
					}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Yields the rows whose offsets from first_index lie in from..to, splitting the number
		/// range where it wraps; the lock is held across the whole enumeration.
		/// </summary>
		private IEnumerable<BinaryRecord> GetBinRecords(long from, long to, long limitStep)
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				long firstIndex = GetMetaValue(MetaIndex.FirstIndex);
				var condition = ConstructSqlCondition(from, to, firstIndex);
				var command = connectionPool.GetSqlCommand(@"select data.num, data.content from data left join blacklist on data.num=blacklist.num where data.num >= @from and data.num <= @to order by data.num");

				// Consecutive values form ranges. Two values give one range; four give start..max,
				// then max..min, which matches nothing because from exceeds to, then min..end.
				for (int i = 0; i < condition.Count - 1; i++)
				{
					command.Parameters.Clear();
					command.Parameters.Add(new SQLiteParameter("from", condition[i]));
					command.Parameters.Add(new SQLiteParameter("to", condition[i + 1]));

					using (var reader = command.ExecuteReader())
						while (true)
						{
							if (reader.Read())
							{
								var recordNum = Convert.ToInt64(reader.GetValue(0));
								var data = (byte[])reader.GetValue(1);
								yield return new BinaryRecord(recordNum, data);
							}

							else if (!reader.NextResult())
								break;
						}
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Moves the records of the database to a new archive file.
		/// </summary>
		/// <returns>Number of archived records.</returns>
		private long MoveRecordsToArchive()
		{
			InitializeDb();

			ArchiveWriter archiveWriter = null;
			TempPathCleaner archiveTempPath = null;
			long count = 0;
			ILockInfo lockInfo = null;

			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				// The archive number is chosen before anything is written, and the file is built
				// under a private temp directory before being moved into the queue directory.
				int index = GenerateIndex();
				archiveTempPath = new TempPathCleaner(Funcs.Combine(tempDir, Path.GetRandomFileName()));
				Funcs.CreateDirectory(archiveTempPath.TempDir);
				archiveWriter = new ArchiveWriter(Funcs.Combine(archiveTempPath.TempDir, ArchiveWriter.ConstructName(index)));

				long readerOffset = GetMetaValue(MetaIndex.ReaderOffset);
				long readerFileNum = GetMetaValue(MetaIndex.ReaderFile);
				long recordCount = GetMetaValue(MetaIndex.RecordCount);
				GetMetaValue(MetaIndex.FirstIndex);

				// When the reader is inside the database, records before its offset were already
				// read and are left out of the archive; when it is in an archive, every database
				// record is unread and is copied.
				long from = 0;
				if (readerFileNum == 0)
					from = readerOffset;

				using (var transaction = connectionPool.BeginTransaction())
				{
					// Offsets from..recordCount map to numbers firstIndex+from through
					// firstIndex+recordCount; the last of these is one past the final record and
					// matches no row.
					foreach (var binRecord in GetBinRecords(from, recordCount, 500))
					{
						archiveWriter.Write(binRecord.Data);
						count++;
					}

					// The writer is disposed before the move, so the file is complete and closed.
					archiveWriter.Dispose();

					if (count > 0)
					{
						var archivePath = Funcs.Combine(dir, Path.GetFileName(archiveWriter.FullPath));
						// A file that already has this name is moved to the invalid directory
						// rather than overwritten.
						if (File.Exists(archivePath))
						{
							Tracer.TraceFormatInfo(Funcs.CurrentCultureFormatter("# archive file {0} already exists", archivePath));
							MoveToInvalidDir(archivePath);
						}

						File.Move(archiveWriter.FullPath, archivePath);
						AddArchiveFile(index, count);

						// A reader inside the database continues at the start of the new archive,
						// which holds exactly the records it had not read.
						if (readerFileNum == 0)
						{
							SetMetaValue(MetaIndex.ReaderFile, index);
							SetMetaValue(MetaIndex.ReaderOffset, 0);
						}
					}
					else if (readerFileNum == 0)
						SetMetaValue(MetaIndex.ReaderOffset, 0);

					// The data table must be empty afterwards; a first index of 0 marks an empty
					// range until InsertRecord sets it to 1.
					DeleteAllRecords();
					CheckRecordCount(0);
					SetMetaValue(MetaIndex.RecordCount, 0);
					SetMetaValue(MetaIndex.FirstIndex, 0);

					transaction.Commit();
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();

				// The temp directory is cleaned whether or not the archive file was moved out of
				// it.
				if (archiveTempPath != null)
					archiveTempPath.Dispose();

				if (archiveWriter != null)
					archiveWriter.Dispose();
			}

			return count;
		}

		/// <summary>
		/// Files are moved to invalid/&lt;ticks of the UTC date&gt;/&lt;ticks since UTC
		/// midnight&gt;_&lt;name&gt;; a path that names nothing is ignored.
		/// </summary>
		private void MoveToInvalidDir(string path)
		{
			var now = DateTime.UtcNow;
			var dayDir = Funcs.Combine(dir, "invalid", now.Date.Ticks.ToString("D"));
			Directory.CreateDirectory(dayDir);

			var targetPath = Funcs.Combine(dayDir,
			                               string.Format(CultureInfo.InvariantCulture, "{0}_{1}",
			                                             now.TimeOfDay.Ticks.ToString("D"), Path.GetFileName(path)));

			if (Directory.Exists(path))
				Directory.Move(path, targetPath);
			else if (File.Exists(path))
				File.Move(path, targetPath);
		}

		internal string InvalidDirFullName
		{
			get { return Funcs.Combine(dir, "invalid"); }
		}

		/// <summary>
		/// True only when the invalid directory exists and holds at least one entry.
		/// </summary>
		internal bool CheckInvalidDir()
		{
			if (!Directory.Exists(InvalidDirFullName))
				return false;

			return Directory.GetFileSystemEntries(InvalidDirFullName).Length != 0;
		}

		/// <summary>
		/// Serializes the item and stores it as a batch of one.
		/// </summary>
		internal void Add(T item)
		{
			PutRecord(serializer.ToByteArray(item));
		}

		internal void Add(IList<T> items)
		{
			var list = new List<T>(items);
			// All items go through one PutRecord call, so they share one size check and one
			// transaction.
			PutRecord(list.ConvertAll(item => serializer.ToByteArray(item)));
		}

		private void PutRecord(byte[] data)
		{
			PutRecord(new[] { data });
		}

		/// <summary>
		/// The writer lock spans the size check, any archiving and the inserts, so no other writer
		/// can run between them.
		/// </summary>
		private void PutRecord(IList<byte[]> records)
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				// The size is checked once per call, before any record of this batch is inserted;
				// when it is over the limit, every record is archived and the file is vacuumed
				// first.
				if (GetDbFileSize() > MaxDbFileSize)
				{
					MoveRecordsToArchive();
					Optimize(destinationPageRatio);
				}

				using (var transaction = connectionPool.BeginTransaction())
				{
					foreach (var data in records)
						InsertRecord(data);

					transaction.Commit();
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Computes the next record number, applies the overwrite policy when the numbering range
		/// is full, and updates the meta table. It runs inside the caller's transaction.
		/// </summary>
		private void InsertRecord(byte[] data)
		{
			long firstIndex = GetMetaValue(MetaIndex.FirstIndex);
			long recordCount = GetMetaValue(MetaIndex.RecordCount);
			long recordNum;

			// The next number is firstIndex plus recordCount, wrapped: first index 5 with 3
			// records gives 8. An empty table restarts numbering at 1.
			if (recordCount > 0)
				recordNum = RestrictIndex(firstIndex, recordCount);
			else
			{
				recordNum = minDbRecordNumber;
				SetMetaValue(MetaIndex.FirstIndex, minDbRecordNumber);
			}

			string commandText;
			SQLiteParameter[] parameters;

			// Reached only when the record count equals the size of the whole numbering range.
			if (recordCount == GetMaxDbRecords())
			{
				if (overwritePolicy == OverwritePolicyType.Overwrite)
				{
					commandText = "delete from data where num=@first; insert into data (num, content) values (@num, @content)";
					parameters = new[]
						{
							new SQLiteParameter("num", recordNum),
							new SQLiteParameter("content", data),
							new SQLiteParameter("first", firstIndex)
						};

					firstIndex = RestrictIndex(firstIndex, 1);
					SetMetaValue(MetaIndex.FirstIndex, firstIndex);

					// Dropping one record from the front shifts every database offset down by one,
					// so a reader inside the database still points at the same record.
					if (GetMetaValue(MetaIndex.ReaderFile) == 0)
					{
						long readerOffset = GetMetaValue(MetaIndex.ReaderOffset);
						readerOffset = Math.Max(0, readerOffset - 1);
						SetMetaValue(MetaIndex.ReaderOffset, readerOffset);
					}
				}
				else if (overwritePolicy == OverwritePolicyType.Archive)
				{
					// Every record is moved out, and the new one is then inserted with the number
					// computed before the move, becoming the only record.
					MoveRecordsToArchive();

					commandText = "insert into data (num, content) values (@num, @content)";
					parameters = new[]
						{
							new SQLiteParameter("num", recordNum),
							new SQLiteParameter("content", data)
						};

					SetMetaValue(MetaIndex.RecordCount, 1);
				}
				else
				{
					// None rejects the insert with InvalidOperationException; any other undefined
					// policy value throws ArgumentOutOfRangeException.
					if (overwritePolicy == OverwritePolicyType.None)
						throw new InvalidOperationException();

					throw new ArgumentOutOfRangeException();
				}
			}
			else
			{
				commandText = "insert into data (num, content) values (@num, @content)";
				parameters = new[]
					{
						new SQLiteParameter("num", recordNum),
						new SQLiteParameter("content", data)
					};

				SetMetaValue(MetaIndex.RecordCount, recordCount + 1);
			}

			var command = connectionPool.GetSqlCommand(commandText);
			command.Parameters.AddRange(parameters);
			command.ExecuteNonQuery();
		}

		#endregion

		#region Meta

		/// <summary>
		/// Each member maps to a fixed row name, and an undefined value throws before any lock is
		/// taken.
		/// </summary>
		private void SetMetaValue(MetaIndex index, long value)
		{
			string commandText;

			switch (index)
			{
				case MetaIndex.FirstIndex:
					commandText = "update meta set value=@value where name='first_index'";
					break;
				case MetaIndex.ReaderOffset:
					commandText = "update meta set value=@value where name='reader_offset'";
					break;
				case MetaIndex.RecordCount:
					commandText = "update meta set value=@value where name='record_count'";
					break;
				case MetaIndex.ReaderFile:
					commandText = "update meta set value=@value where name='reader_file'";
					break;
				default:
					throw new ArgumentOutOfRangeException(index.ToString());
			}

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				var command = connectionPool.GetSqlCommand(commandText);
				command.Parameters.Add(new SQLiteParameter("value", value));
				command.ExecuteNonQuery();
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		private long GetMetaValue(MetaIndex index)
		{
			return ReadMetaValue(index);
		}

		/// <summary>
		/// Every call runs a query and nothing is cached, so values are always read from the
		/// database.
		/// </summary>
		private long ReadMetaValue(MetaIndex index)
		{
			string commandText;

			switch (index)
			{
				case MetaIndex.FirstIndex:
					commandText = "select value from meta where name='first_index'";
					break;
				case MetaIndex.ReaderOffset:
					commandText = "select value from meta where name='reader_offset'";
					break;
				case MetaIndex.RecordCount:
					commandText = "select value from meta where name='record_count'";
					break;
				case MetaIndex.ReaderFile:
					commandText = "select value from meta where name='reader_file'";
					break;
				default:
					throw new ArgumentOutOfRangeException(index.ToString());
			}

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);
				return Convert.ToInt64(connectionPool.GetSqlCommand(commandText).ExecuteScalar());
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		#endregion

		#region Sizes

		/// <summary>
		/// Does not call InitializeDb; the size comes from page count times page size.
		/// </summary>
		internal long QueueFileSize
		{
			get { return GetDbFileSize(); }
		}

		internal long QueueSize
		{
			get
			{
				InitializeDb();
				return GetMetaValue(MetaIndex.RecordCount);
			}
		}

		/// <summary>
		/// Sums the per-archive counts; row 0 keeps the count of 0 it was created with, so the
		/// total covers archived records only.
		/// </summary>
		internal long ArchiveSize
		{
			get
			{
				InitializeDb();

				long result = 0;
				foreach (var records in GetArchiveHasRecords().Values)
					result += records;

				return result;
			}
		}

		/// <summary>
		/// Total of archived and database records, read under one reader lock.
		/// </summary>
		internal long FullSize
		{
			get
			{
				InitializeDb();

				long result = 0;
				ILockInfo lockInfo = null;
				try
				{
					lockInfo = connectionPool.AcquireReaderLock(timeout);
					result = ArchiveSize + QueueSize;
				}
				finally
				{
					if (lockInfo != null)
						lockInfo.ReleaseLock();
				}

				return result;
			}
		}

		/// <summary>
		/// Example: reader file 3 at offset 2, archives {0:0, 3:10, 7:5} and 4 database records.
		/// Key 0 adds 4, key 3 adds 10 - 2 = 8 and key 7 adds 5, giving 17.
		/// </summary>
		internal long UnreadSize
		{
			get
			{
				InitializeDb();

				long result = 0;
				ILockInfo lockInfo = null;
				try
				{
					lockInfo = connectionPool.AcquireReaderLock(timeout);

					long readerFileNum = GetMetaValue(MetaIndex.ReaderFile);
					long readerOffset = GetMetaValue(MetaIndex.ReaderOffset);

					foreach (var archive in GetArchiveHasRecords())
					{
						if (archive.Key > readerFileNum)
							result += archive.Value;

						else if (archive.Key == readerFileNum)
						{
							if (readerFileNum == 0)
								result += GetMetaValue(MetaIndex.RecordCount) - readerOffset;
							else
								result += archive.Value - readerOffset;
						}
						else if (archive.Key < readerFileNum && archive.Key == 0)
							result += GetMetaValue(MetaIndex.RecordCount);
					}
				}
				finally
				{
					if (lockInfo != null)
						lockInfo.ReleaseLock();
				}

				return result;
			}
		}

		internal long ReaderOffset
		{
			get
			{
				InitializeDb();
				return GetMetaValue(MetaIndex.ReaderOffset);
			}
		}

		internal long ReaderFile
		{
			get
			{
				InitializeDb();
				return GetMetaValue(MetaIndex.ReaderFile);
			}
		}

		/// <summary>
		/// The count includes row 0 for the database, so a queue with no archive files reports 1.
		/// </summary>
		internal int ArchiveCount
		{
			get
			{
				InitializeDb();
				return GetArchiveHasRecords().Count;
			}
		}

		#endregion

		#region Reading

		/// <summary>
		/// Returns false when nothing remains past offset in the archive; file errors propagate to
		/// TryReadNext.
		/// </summary>
		private bool TryReadArchive(long fileNumber, long offset, out IInputProvider<T> inputProvider)
		{
			InitializeDb();

			inputProvider = null;
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				var archiveReader = new ArchiveReader<T>(dir, (int)fileNumber, serializer, offset);
				// Reading one item through an input that is disposed at once shows whether
				// anything remains; null means the archive is exhausted.
				if (ReadFirst(archiveReader) == null)
					return false;

				inputProvider = archiveReader;
				return true;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		private T ReadFirst(ArchiveReader<T> archiveReader)
		{
			using (var input = archiveReader.CreateInput())
				return input.Read();
		}

		/// <summary>
		/// Strips the record numbers and yields only the items.
		/// </summary>
		private IEnumerable<T> GetData(IEnumerable<Record> records)
		{
			foreach (var record in records)
				yield return record.Data;
		}

		/// <summary>
		/// Example: committed file 3, archives {0, 3, 7}, in-memory FileIndex 1 and Offset 4. One
		/// step gives file 7, and the committed offset is not added because a file was stepped, so
		/// the result is file 7 at offset 4.
		/// </summary>
		private ReaderPosition GetReaderPosition(ReaderPosition position)
		{
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				var result = default(ReaderPosition);
				long fileNumber = GetMetaValue(MetaIndex.ReaderFile);

				for (int i = 0; i < readerPosition.FileIndex; i++)
					fileNumber = GetNextIndex((int)fileNumber);

				long offset = readerPosition.Offset;
				if (readerPosition.FileIndex == 0)
					offset += GetMetaValue(MetaIndex.ReaderOffset);

				result.FileIndex = (int)fileNumber;
				result.Offset = offset;
				return result;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Reads the next portion of unread records from archive files or db base.
		/// </summary>
		internal bool TryReadNext(long userCount, out IInputProvider<T> inputProvider)
		{
			InitializeDb();

			inputProvider = null;
			ILockInfo lockInfo = null;

			try
			{
				try
				{
					lockInfo = connectionPool.AcquireReaderLock(timeout);

					while (true)
					{
						// The position is resolved again on each pass, so archives skipped below
						// are reflected.
						var position = GetReaderPosition(readerPosition);
						long fileNumber = position.FileIndex;
						long offset = position.Offset;

						// Once the database is reached, the result depends only on whether at
						// least minReadCount unread records remain.
						if (fileNumber == 0)
							return TryReadIndexedRecords(offset, minReadCount, userCount, out inputProvider);

						try
						{
							// An exhausted archive moves the in-memory position on to the next
							// file, and the loop resolves again.
							if (!TryReadArchive(fileNumber, offset, out inputProvider))
							{
								SkipArchive();
								continue;
							}

							return true;
						}
						catch (Exception ex)
						{
							var errorMessage = Properties.Resources.AuditCoreWriteActivityRecordsError;
							Tracer.TraceFormatInfo("# cannot read archive file {0}: {1}", fileNumber, ex);
							errorListener.Add(new Error(SeverityLevel.Error, errorListener.ServerName,
							                            Funcs.CurrentCultureFormatter(errorMessage, fileNumber, ex.Message)));

							Tracer.TraceFormatInfo("# skip archive file");
							// A failing archive is reported, skipped in memory, and its file moved
							// to the invalid directory; the loop then continues with the next
							// file.
							SkipArchive();

							var fileName = Funcs.Combine(dir, ArchiveWriter.ConstructName((int)fileNumber));
							Tracer.TraceFormatInfo("# move file {0} to invalid directory", fileName);
							MoveToInvalidDir(fileName);
						}
					}
				}
				catch (Exception)
				{
					// On any exception that escapes, a provider that was already created and is
					// disposable is released before the rethrow.
					var disposable = inputProvider as IDisposable;
					if (disposable != null)
						disposable.Dispose();

					throw;
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Read the indexed records in base.
		/// </summary>
		/// <param name="aFrom">Offset of the first record in base to read.</param>
		/// <param name="aMinCount">Minimum count of records to read.</param>
		/// <param name="userCount">Maximum count of records to read.</param>
		/// <param name="inputProvider"></param>
		/// <returns></returns>
		internal bool TryReadIndexedRecords(long aFrom, long aMinCount, long userCount, out IInputProvider<T> inputProvider)
		{
			InitializeDb();

			inputProvider = null;
			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireReaderLock(timeout);

				long readerRecord = aFrom;
				long firstIndex = GetMetaValue(MetaIndex.FirstIndex);
				long startRecord = RestrictIndex(firstIndex, readerRecord);
				long recordCount = GetMetaValue(MetaIndex.RecordCount);

				// Offsets count from first_index, so the unread count is recordCount - aFrom.
				// Example: first index 10, 8 records, aFrom 3 and a limit of 100 give 5 records,
				// numbered 13 to 17.
				var recordsCount = Math.Min(userCount, recordCount - readerRecord);

				if (recordsCount < aMinCount)
					return false;

				// RecordRange2 loads the whole range into memory during Prepare, under a reader
				// lock.
				var rangeProvider = new RecordRange2(this, startRecord, startRecord + recordsCount - 1);
				rangeProvider.Prepare();

				inputProvider = rangeProvider;

				return true;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// For an archive position, walks the archives numbered at or above the current file and
		/// subtracts each full count from offset plus increment, storing the remainder at the first
		/// archive it falls inside; if none fits, the position is returned unchanged. For the
		/// database it throws when the new offset would pass the record count.
		/// </summary>
		private ReaderPosition GetNextToReadIndex(ReaderPosition aReadPosition, long increment)
		{
			var newRecordPosition = aReadPosition;

			if (newRecordPosition.FileIndex != 0)
			{
				var fileIndex = newRecordPosition.FileIndex;
				var readerOffset = newRecordPosition.Offset + increment;
				foreach (var pair in GetArchiveHasRecords())
					if (pair.Key >= fileIndex)
						if (pair.Value <= readerOffset)
							readerOffset -= pair.Value;
						else
						{
							newRecordPosition.FileIndex = fileIndex;
							newRecordPosition.Offset = readerOffset;
							break;
						}
			}
			else
			{
				if (newRecordPosition.Offset + increment > GetMetaValue(MetaIndex.RecordCount))
					throw new InvalidOperationException();

				newRecordPosition.Offset = newRecordPosition.Offset + increment;
			}

			return newRecordPosition;
		}

		/// <summary>
		/// Changes only the in-memory position; nothing is written until CommitReaderPosition.
		/// </summary>
		private void SkipArchive()
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				readerPosition.FileIndex = readerPosition.FileIndex + 1;
				readerPosition.Offset = 0;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Increment the reader position in record list or db base.
		/// </summary>
		/// <param name="increment"></param>
		internal void IncrementReaderPosition(long increment)
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				// Only the offset moves; moving to the next file happens in TryReadNext, which
				// skips an archive once reading from the advanced offset yields nothing.
				readerPosition.Offset = readerPosition.Offset + increment;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		/// <summary>
		/// Commit the read record from reader position in queue to pos db.
		/// </summary>
		internal void CommitReaderPosition()
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				// Example: committed database offset 10 plus 5 consumed in memory commits file 0
				// at offset 15.
				var position = GetReaderPosition(readerPosition);
				long fileNumber = position.FileIndex;
				long offset = position.Offset;

				using (var transaction = connectionPool.BeginTransaction())
				{
					SetMetaValue(MetaIndex.ReaderFile, fileNumber);
					SetMetaValue(MetaIndex.ReaderOffset, offset);

					transaction.Commit();
				}

				// The committed values now include this progress, so the relative position starts
				// again at zero.
				readerPosition.FileIndex = 0;
				readerPosition.Offset = 0;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		#endregion

		#region Deleting

		/// <summary>
		/// Converts offsets from first_index into record-number bounds, adding a split at the wrap
		/// point when the range crosses it. Example: first index 1, from 0 and to 2 give [1, 3].
		/// </summary>
		private IList<long> ConstructSqlCondition(long from, long to, long firstIndex)
		{
			var inputs = new List<long>();

			var thresholder = maxDbRecordNumber - firstIndex;
			inputs.Add(RestrictIndex(firstIndex, from));

			if (from <= thresholder)
				if (to > thresholder)
				{
					inputs.Add(maxDbRecordNumber);
					inputs.Add(minDbRecordNumber);
				}

			inputs.Add(RestrictIndex(firstIndex, to));

			return inputs;
		}

		/// <summary>
		/// Delete the read records from db base.
		/// </summary>
		/// <returns>Number of deleted entries.</returns>
		internal long DeleteReadRecordsFromDb()
		{
			InitializeDb();

			long deletedCount = 0;
			ILockInfo lockInfo = null;

			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				long readerOffset = GetMetaValue(MetaIndex.ReaderOffset);

				if (GetMetaValue(MetaIndex.ReaderFile) != 0 || readerOffset == 0)
					return 0;

				long firstIndex = GetMetaValue(MetaIndex.FirstIndex);
				long recordCount = GetMetaValue(MetaIndex.RecordCount);

				var condition = ConstructSqlCondition(0, readerOffset - 1, firstIndex);

				using (var trans = connectionPool.BeginTransaction())
				{
					deletedCount = DeleteChangedRecords(condition);

					SetMetaValue(MetaIndex.ReaderOffset, 0);

					var newFirstIndex = RestrictIndex(firstIndex, readerOffset);
					SetMetaValue(MetaIndex.FirstIndex, newFirstIndex);

					var restCount = recordCount - readerOffset;
					// Checked before the count is stored; a mismatch throws before the commit.
					CheckRecordCount(restCount);
					SetMetaValue(MetaIndex.RecordCount, restCount);

					trans.Commit();
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}

			return deletedCount;
		}

		/// <summary>
		/// Throws InvalidOperationException when the data table does not hold exactly the expected
		/// number of rows.
		/// </summary>
		private void CheckRecordCount(long expectedCount)
		{
			var execCount = GetDbTableCount();
			if (expectedCount != execCount)
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Values are taken in pairs, (0,1) and (2,3), as inclusive number ranges; an odd count
		/// throws ArgumentException. Returns the total number of deleted rows.
		/// </summary>
		long DeleteChangedRecords(IList<long> args)
		{
			if (args.Count%2 != 0)
				throw new ArgumentException(args.Count.ToString());

			long totalUpdatedRows = 0;
			ILockInfo lockInfo = null;

			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				var command = connectionPool.GetSqlCommand(@"delete from data where num >= @from and num <= @to;");

				using (var trans = connectionPool.BeginTransaction())
				{
					for (int i = 0; i < args.Count - 1; i += 2)
					{
						command.Parameters.Clear();
						command.Parameters.Add(new SQLiteParameter("from", args[i]));
						command.Parameters.Add(new SQLiteParameter("to", args[i + 1]));

						int updatedRows = command.ExecuteNonQuery();
						totalUpdatedRows += updatedRows;
					}

					trans.Commit();
				}
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}

			return totalUpdatedRows;
		}

		/// <summary>
		/// Deletes one inclusive number range and returns the number of deleted rows.
		/// </summary>
		long DeleteChangedRecords(long from, long to)
		{
			long updatedRows;
			ILockInfo lockInfo = null;

			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				var command = connectionPool.GetSqlCommand(@"delete from data where num >= @from and num <= @to;");

				command.Parameters.Add(new SQLiteParameter("from", from));
				command.Parameters.Add(new SQLiteParameter("to", to));

				updatedRows = command.ExecuteNonQuery();
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}

			return updatedRows;
		}

		/// <summary>
		/// Empties the data table without touching meta; callers reset the count and first index
		/// themselves.
		/// </summary>
		private long DeleteAllRecords()
		{
			long countRecordDelete;
			ILockInfo lockInfo = null;

			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				var command = connectionPool.GetSqlCommand(@"delete from data;");

				countRecordDelete = command.ExecuteNonQuery();
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}

			return countRecordDelete;
		}

		#endregion

		/// <summary>
		/// Returns false when the cleaner reports no work done; after a clean, the pool's
		/// connections are closed.
		/// </summary>
		private bool Optimize(double ratio)
		{
			InitializeDb();

			ILockInfo lockInfo = null;
			try
			{
				lockInfo = connectionPool.AcquireWriterLock(timeout);

				if (!vacuumCleaner.Clean(ratio))
					return false;

				connectionPool.Close();
				return true;
			}
			finally
			{
				if (lockInfo != null)
					lockInfo.ReleaseLock();
			}
		}

		private ILockInfo GetWriterLock(TimeSpan timeout)
		{
			return connectionPool.AcquireWriterLock(timeout);
		}

		private TransactionData BeginTransaction()
		{
			InitializeDb();

			return connectionPool.BeginTransaction();
		}

		/// <summary>
		/// Closes underlying database connections.
		/// </summary>
		/// <remarks>
		/// If any method modifying database state is called after this function, initialization is performed again.
		/// </remarks>
		public void Close()
		{
			lock (syncObject)
			{
				// Cleared first, so the next InitializeDb repeats table creation and the
				// consistency check and resets the in-memory reader position.
				initialized = false;

				ILockInfo lockInfo = null;
				try
				{
					lockInfo = connectionPool.AcquireWriterLock(timeout);

					if (connectionPool != null)
						connectionPool.Close();
				}
				finally
				{
					if (lockInfo != null)
						lockInfo.ReleaseLock();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the pool and the temp directory cleaner; there is no finalizer, and disposing
		/// is the only path that does work.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (connectionPool != null)
					connectionPool.Dispose();

				if (tempPath != null)
					tempPath.Dispose();
			}
		}

		#region Nested types

		/// <summary>
		/// A serialized record with its data-table number, used when copying database rows.
		/// </summary>
		internal class BinaryRecord
		{
			private long recordNum;
			private byte[] data;

			internal BinaryRecord(long recordNum, byte[] data)
			{
				this.recordNum = recordNum;
				this.data = data;
			}

			public long RecordNum
			{
				get { return recordNum; }
			}

			public byte[] Data
			{
				get { return data; }
			}
		}

		/// <summary>
		/// A deserialized item with its data-table number.
		/// </summary>
		internal class Record
		{
			private long recordNum;
			private T data;

			internal Record(long recordNum, T data)
			{
				this.recordNum = recordNum;
				this.data = data;
			}

			public long RecordNum
			{
				get { return recordNum; }
			}

			public T Data
			{
				get { return data; }
			}
		}

		/// <summary>
		/// Create the temp database for read entries from queue.
		/// </summary>
		internal class RecordRange : IInputProvider<Record>, IDisposable
		{
			private readonly object syncObject = new object();
			private bool prepared = false;
			private ConnectionPool2 dbReaderConnectionPool;
			private string tableName;
			private TempPathCleaner tempDir;
			private PersistentQueue<T> parent;
			private long startRange;
			private long endRange;

			#region .ctor

			public RecordRange(PersistentQueue<T> parent, long start, long end)
			{
				this.parent = parent;
				startRange = start;
				endRange = end;
			}

			#endregion

			internal void Prepare()
			{
				PrepareDb();
			}

			/// <summary>
			/// Runs once: it copies the range from the main database into a table in a separate
			/// temporary database, then keeps a pool open only on that file.
			/// </summary>
			private void PrepareDb()
			{
				lock (syncObject)
				{
					if (prepared)
						return;

					const string databaseNameFormat = "zf{0}";
					const string tableNameFormat = "r{0}";
					const string qualifiedTableNameFormat = "{0}.{1}";
					const string attachDatabaseCommandText = "attach database @file as {0}";
					const string createRangeTableCommandText = "create table {0} as select data.num, data.content from data left join blacklist on data.num=blacklist.num where data.num >= @from and data.num <= @to order by data.num";
					const string detachDatabaseCommandText = "detach database {0}";

					// GUID-based names keep concurrent ranges apart in both the attached schema
					// and the temp files.
					var databaseName = string.Format(databaseNameFormat, Guid.NewGuid().ToString("N"));
					tableName = string.Format(tableNameFormat, Guid.NewGuid().ToString("N"));

					var qualifiedTableName = string.Format(qualifiedTableNameFormat, databaseName, tableName);

					tempDir = new TempPathCleaner(Funcs.Combine(parent.tempDir, Path.GetRandomFileName()));
					Funcs.CreateDirectory(tempDir.TempDir);
					var tempFile = Funcs.Combine(tempDir.TempDir, databaseName);

					// A second pool over the main database file attaches the temp database and
					// copies the range with one create-table-as-select.
					var dbReaderSettings = parent.dbSettings.Clone();
					dbReaderSettings.SetPragma(CONS.SYNCHRONOUS, CONS.OFF);
					dbReaderConnectionPool = new ConnectionPool2(new CustomConnectionProvider(dbReaderSettings));

					ILockInfo lockInfo = null;
					try
					{
						// The parent's writer lock is held from attach to detach.
						lockInfo = parent.connectionPool.AcquireWriterLock(parent.timeout);

						var command = string.Format(attachDatabaseCommandText, databaseName);
						var attachCommand = dbReaderConnectionPool.GetSqlCommand(command);
						attachCommand.Parameters.Add(new SQLiteParameter("file", tempFile));
						attachCommand.ExecuteNonQuery();

						command = string.Format(createRangeTableCommandText, qualifiedTableName);

						var side = dbReaderConnectionPool.GetSqlCommand(command);
						side.Parameters.Add(new SQLiteParameter("from", startRange));
						side.Parameters.Add(new SQLiteParameter("to", endRange));

						side.ExecuteNonQuery();

						command = string.Format(detachDatabaseCommandText, databaseName);
						dbReaderConnectionPool.GetSqlCommand(command).ExecuteNonQuery();
					}
					finally
					{
						if (lockInfo != null)
							lockInfo.ReleaseLock();
					}

					// The pool on the main file is replaced by one opened directly on the temp
					// file, where the range table now lives and where CreateInput queries it.
					dbReaderConnectionPool.Dispose();
					dbReaderConnectionPool = new ConnectionPool2(new DbConnectionSettings(tempFile));

					prepared = true;
				}
			}

			/// <summary>
			/// Prepares on first use, then opens a reader over the copied table.
			/// </summary>
			public IDisposableInputConveyer<Record> CreateInput()
			{
				PrepareDb();

				var commandText = string.Format(@"select num, content from {0}", tableName);
				return new RecordRangeEnum(dbReaderConnectionPool.GetSqlCommand(commandText).ExecuteReader(), parent);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Closes the temp database pool and cleans its directory.
			/// </summary>
			protected virtual void Dispose(bool aDisposing)
			{
				if (dbReaderConnectionPool != null)
					dbReaderConnectionPool.Dispose();

				if (tempDir != null)
					tempDir.Dispose();
			}

			internal sealed class RecordRangeEnum : DisposableInputConveyer<Record>
			{
				private readonly SQLiteDataReader reader;
				private readonly PersistentQueue<T> parent;

				public RecordRangeEnum(SQLiteDataReader reader, PersistentQueue<T> parent)
				{
					this.reader = reader;
					this.parent = parent;
				}

				/// <summary>
				/// Deserializes each row's blob with the parent's serializer, moving through every
				/// result set, and returns null once all are exhausted.
				/// </summary>
				public override Record Read()
				{
					do
					{
						if (reader.Read())
						{
							var recordNum = Convert.ToInt64(reader.GetValue(0));
							var item = BlobHelper.ReadBlob<T>(parent.serializer, (byte[])reader.GetValue(1));

							return new Record(recordNum, item);
						}
					} while (reader.NextResult());

					return null;
				}

				protected override void Dispose(bool aDisposing)
				{
					if (reader != null)
						reader.Dispose();
				}
			}
		}

		/// <summary>
		/// Buffers a range of database items in memory for TryReadIndexedRecords, so reading them
		/// needs no open connection.
		/// </summary>
		internal class RecordRange2 : IInputProvider<T>
		{
			private readonly object syncObject = new object();
			private bool prepared = false;
			private PersistentQueue<T> parent;
			private long startRange;
			private long endRange;

			private List<T> lstItems = new List<T>();

			#region .ctor

			public RecordRange2(PersistentQueue<T> parent, long start, long end)
			{
				this.parent = parent;
				startRange = start;
				endRange = end;
			}

			#endregion

			internal void Prepare()
			{
				PrepareDb();
			}

			/// <summary>
			/// Runs once under syncObject; rows are read in number order under the parent's reader
			/// lock and only their items are kept.
			/// </summary>
			private void PrepareDb()
			{
				lock (syncObject)
				{
					if (prepared)
						return;

					ILockInfo lockInfo = null;
					try
					{
						lockInfo = parent.connectionPool.AcquireReaderLock(parent.timeout);

						var command = parent.connectionPool.GetSqlCommand(@"select data.num, data.content from data left join blacklist on data.num=blacklist.num where data.num >= @from and data.num <= @to order by data.num");

						command.Parameters.Add(new SQLiteParameter("from", startRange));
						command.Parameters.Add(new SQLiteParameter("to", endRange));

						using (var reader = command.ExecuteReader())
							while (true)
							{
								while (reader.Read())
								{
									var recordNum = Convert.ToInt64(reader.GetValue(0));
									var item = BlobHelper.ReadBlob<T>(parent.serializer, (byte[])reader.GetValue(1));

									Record record = new Record(recordNum, item);

									lstItems.Add(record.Data);
								}

								if (!reader.NextResult())
									break;
							}
					}
					finally
					{
						if (lockInfo != null)
							lockInfo.ReleaseLock();
					}

					prepared = true;
				}
			}

			/// <summary>
			/// Each call returns a new input over the same buffered list.
			/// </summary>
			public IDisposableInputConveyer<T> CreateInput()
			{
				PrepareDb();

				return new ReaderToConveyer<T>(lstItems).CreateInput();
			}
		}

		#endregion
	}
}
