/*
 * Imports compressed event-log files into SQL Server. Callers queue file paths with AddLogPaths,
 * set the tuning properties and optionally a progress bar, then call Run with an open connection.
 * Run decompresses each file, parses one record per line, and fills three in-memory DataTables
 * plus a list of newly seen computers. Once BatchSize records pile up, counted across files,
 * Insert bulk-copies all of it in one transaction and retries on SQL errors, and ClearDataCache
 * then empties the tables for the next batch. Cancellation is checked through UpdatePB, which
 * throws, and Run swallows that exception when bCancel is set.
 */
using LogonSessionManagement.Events;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices.ActiveDirectory;

using Ellavan.Utilities;
using PrivaLio;
using RepositoryLib;
using ELMLib;

namespace EventManager {
	/// <summary>
	/// Subclasses can change how a line becomes a record through ParseRecord, and can add column
	/// values through FillAdvancedRows.
	/// </summary>
	public class DataBaseImporter {
		/// <summary>
		/// tempDir is only stored here and is handed to GzipFileReader for each file in Run. The
		/// cache tables are built once and reused by every run.
		/// </summary>
		public DataBaseImporter( string tempDir ) {
			CreateCache();
			tempFilesDir = tempDir;
		}

		/// <summary>
		/// Seconds given to SqlBulkCopy for each table write inside Insert; defaults to 900.
		/// </summary>
		public int BulkCopyTimeout {
			get {
				return m_timeOut;
			}
			set {
				m_timeOut = value;
			}
		}

		/// <summary>
		/// Number of parsed records that triggers a bulk insert; defaults to 4000. The count
		/// carries across file boundaries, so one batch may mix records from several files.
		/// </summary>
		public int BatchSize {
			get {
				return m_batchSize;
			}
			set {
				m_batchSize = value;
			}
		}

		/// <summary>
		/// Limit on the failure counter in Insert: SQL errors stop being retried once the counter
		/// reaches it. Defaults to 5.
		/// </summary>
		public int DeadLockErrorCount {
			get {
				return m_deadLockErrorCount;
			}
			set {
				m_deadLockErrorCount = value;
			}
		}

		/// <summary>
		/// When true, Run drops records written before the cutoff derived from StoreRecDays.
		/// </summary>
		public bool DeleteOldRecs {
			get {
				return m_deleteOldRecs;
			}
			set {
				m_deleteOldRecs = value;
			}
		}

		/// <summary>
		/// When true, each record also gets a LOGS_EXT row holding its full description.
		/// </summary>
		public bool WriteDescriptions {
			get {
				return m_insertDecriptions;
			}
			set {
				m_insertDecriptions = value;
			}
		}

		/// <summary>
		/// Age in days for the DeleteOldRecs cutoff. With the default of -1 the cutoff lies one day
		/// after now, so with DeleteOldRecs on, every record written before then is dropped.
		/// </summary>
		public int StoreRecDays {
			get {
				return m_recstoredays;
			}
			set {
				m_recstoredays = value;
			}
		}

		public int StoreRecBlockSize {
			get {
				return m_recBlockSize;
			}
			set {
				m_recBlockSize = value;
			}
		}

		/// <summary>
		/// Count of rows built into the cache during the last Run, reset when Run starts. Unlike
		/// Run's return value, it also counts rows from a batch that was never committed.
		/// </summary>
		public int TotalRecordsImported {
			get {
				return m_totalRecords;
			}
		}

		/// <summary>
		/// Paths keep the order given, and Run processes them in that order. Only an exact,
		/// case-sensitive string match counts as a duplicate, and it is just traced.
		/// </summary>
		public void AddLogPaths( ICollection<String> log_paths ) {

			foreach( string currPath in log_paths ) {
				string formatted_currPath = currPath;

				if( !m_logPaths.Contains( formatted_currPath ) )
					m_logPaths.Add( formatted_currPath );
				else
					Trace.TraceInformation( "{0} is in the list already", formatted_currPath );
			}
		}
		public void ClearLogPaths() {
			m_logPaths.Clear();
		}

		private static DateTime EventLogStart() {

			return new System.DateTime( 1970, 1, 1 );
		}
		/// <summary>
		/// Event times are stored as seconds since 1970-01-01; for example, 86400 gives 1970-01-02
		/// 00:00. The result has Kind Unspecified, which ToLocalTime later treats as UTC.
		/// </summary>
		private static DateTime EventLogToDateTime( uint seconds ) {
			DateTime Base = EventLogStart();

			return Base.AddSeconds( seconds );
		}

		public void SetDateFilter( DateTime bDate, DateTime eDate ) {
			m_dateBegin = bDate;
			m_dateEnd = eDate;
			m_bDateFilter = true;
		}
		public void UnSetDateFilter() {
			m_bDateFilter = false;
		}

		/// <summary>
		/// Keyed by archive folder name, which is the parent directory of a log file; each value is
		/// the start and end passed to p_DeleteEvents. Run removes an entry after using it, so a
		/// range is deleted only once even when several files share a folder.
		/// </summary>
		public Dictionary<string, KeyValuePair<DateTime, DateTime>> EventsToDelete { get { return m_hashEventsToDelete; } set { m_hashEventsToDelete = value; } }

		/// <summary>
		/// Column order matters here. SqlBulkCopy gets no column mappings, so it maps these columns
		/// to the destination tables by ordinal position. Columns that Run does not set stay DBNull
		/// unless FillAdvancedRows fills them.
		/// </summary>
		private void CreateCache() {
			dtLogs = new DataTable( "Logs" );
			dtLogs.CaseSensitive = true;
			dtLogs.Columns.Add( "ArcID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "LogID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "Reserved", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "OSType", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "VersionMajor", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "VersionMinor", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "LogFile", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "RecordNumber", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "MachineName", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "Executor", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "Domain", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "EventTypeID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "EventSource", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "EventID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "EventCategory", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "MachineTime", System.Type.GetType( "System.DateTime" ) );
			dtLogs.Columns.Add( "LocalTime", System.Type.GetType( "System.DateTime" ) );
			dtLogs.Columns.Add( "SID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "EventType", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "Computer", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "LogonID", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "Workstation_name", System.Type.GetType( "System.String" ) );
			dtLogs.Columns.Add( "EventTypeOperation", System.Type.GetType( "System.Int32" ) );
			dtLogs.Columns.Add( "EventLogID", System.Type.GetType( "System.String" ) );


			dtLogExt = new DataTable( "LogsExt" );
			dtLogExt.CaseSensitive = true;
			dtLogExt.Columns.Add( "ARCID", System.Type.GetType( "System.Int32" ) );
			dtLogExt.Columns.Add( "LogID", System.Type.GetType( "System.Int32" ) );
			dtLogExt.Columns.Add( "Value", System.Type.GetType( "System.String" ) );

			dtLogStrs = new DataTable( "LogString" );
			dtLogStrs.CaseSensitive = true;
			dtLogStrs.Columns.Add( "ARCID", System.Type.GetType( "System.Int32" ) );
			dtLogStrs.Columns.Add( "LogID", System.Type.GetType( "System.Int32" ) );
			dtLogStrs.Columns.Add( "StrId", System.Type.GetType( "System.Int32" ) );
			dtLogStrs.Columns.Add( "Str", System.Type.GetType( "System.String" ) );

			// m_arrTables and m_tableNames are paired by index, so dtLogs goes to LOGS, dtLogStrs
			// to LOGSTR and dtLogExt to LOGS_EXT. Reordering one array without the other sends
			// rows to the wrong table.
			m_arrTables = new DataTable[] { dtLogs, dtLogStrs, dtLogExt };
			m_arrComputersInfo = new List<ComputerRow>();
			m_tableNames = new string[] { "LOGS", "LOGSTR", "LOGS_EXT" };
		}

		/// <summary>
		/// Empties the rows and the pending computer info but keeps the table schemas, so the same
		/// cache serves the next batch or run.
		/// </summary>
		private void ClearDataCache() {
			foreach( DataTable dt in m_arrTables ) {
				dt.Rows.Clear();
			}

			m_arrComputersInfo.Clear();
			GC.Collect();
		}

		private int GetArchiveId( string logFile, DateTime timewritten ) {
			int result;
			using( SqlCommand cmd = new SqlCommand( "p_InitializeArchive", reportDB ) ) {
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add( new SqlParameter( "@logFile", SqlDbType.NVarChar, 255 ) );
				cmd.Parameters.Add( new SqlParameter( "@arcPath", SqlDbType.NVarChar, 255 ) );
				cmd.Parameters.Add( new SqlParameter( "@logStart", SqlDbType.DateTime ) );
				cmd.Parameters.Add( new SqlParameter( "@logEnd", SqlDbType.DateTime ) );
				cmd.Parameters.Add( new SqlParameter( "@pID", SqlDbType.UniqueIdentifier ) );
				cmd.Parameters[ "@logFile" ].Value = logFile;
				cmd.Parameters[ "@arcPath" ].Value = string.Empty;
				cmd.Parameters[ "@logStart" ].Value = timewritten;
				cmd.Parameters[ "@logEnd" ].Value = timewritten.ToLocalTime();
				cmd.Parameters[ "@pID" ].Value = DBNull.Value;

				cmd.Parameters.Add( new SqlParameter( "@ArcID", SqlDbType.Int, 4 ) );
				cmd.Parameters[ "@ArcID" ].Direction = ParameterDirection.Output;

				cmd.ExecuteNonQuery();

				result = ( int )cmd.Parameters[ "@ArcID" ].Value;
			}
			return result;
		}

		/// <summary>
		/// Writes the three cached tables and the pending computer rows in one transaction, so a
		/// batch is committed whole or not at all. On a retryable failure the transaction is rolled
		/// back and the same cached rows are sent again in a fresh transaction.
		/// </summary>
		private void Insert() {
			int deadLocks = 0;
			bool batchInserted = false;
			while( !batchInserted ) {
				using( SqlTransaction transaction = reportDB.BeginTransaction( "batchTransaction" ) ) {
					using( SqlBulkCopy bulk_insetrer = new SqlBulkCopy( reportDB, SqlBulkCopyOptions.Default, transaction ) ) {
						try {
							//copying information to DB
							bulk_insetrer.BulkCopyTimeout = m_timeOut;
							// Checks that every cached table has a destination name before
							// anything is written.
							if( m_arrTables.GetLength( 0 ) > m_tableNames.GetLength( 0 ) )
								throw new Exception( "Timeout error" );

							Int32 i;
							for( i = 0; i < m_arrTables.GetLength( 0 ); i++ ) {
								bulk_insetrer.DestinationTableName = m_tableNames[ i ];
								bulk_insetrer.WriteToServer( m_arrTables[ i ] );
								if( pBar != null )
									UpdatePB();
							}

							// Computer rows go through p_AddComputer in the same transaction, so
							// they commit or roll back together with the batch.
							Insert_ComputerInfo( transaction );
							transaction.Commit();
							batchInserted = true;
						} catch( Exception ex ) {
							// Every failure adds 1, and a deadlock (error 1205) adds 1 more. With
							// the default limit of 5, repeated deadlocks give counters of 2, 4 and
							// 6, so the third failed attempt is thrown. Any other SQL error counts
							// 1 through 5 and is thrown after five attempts.
							deadLocks++;
							Trace.TraceError( "ERROR WHILE IMPORTING RECORDS: {0}", ex );
							// If the rollback itself fails, the rollback exception propagates in
							// place of the original one.
							try {
								transaction.Rollback();
							} catch( Exception exc ) {
								Trace.TraceError( "ERROR: UNABLE TO ROLLBACK TRANSACTION: {0}", exc );
								throw;
							}
							SqlException sqlEx = ex as SqlException;
							if( sqlEx != null ) {
								Trace.TraceError( "SQLException has occurred: {0}", sqlEx );

								if( sqlEx.Number == 1205 ) {
									deadLocks++;
									Trace.TraceError( "Deadlock N" + deadLocks.ToString() );
								}

								// Error 1105 is rethrown at once, whatever the counter says.
								if( sqlEx.Number == 1105 ) {
									Trace.TraceError( "The transaction log file is full" + sqlEx );
									throw;
								}
							}

							// Non-SQL exceptions, including the cancellation thrown by UpdatePB,
							// are never retried.
							if( ex is SqlException ) {
								if( m_deadLockErrorCount <= deadLocks )
									throw;
							} else {
								throw;
							}
						}
					}
				}//SqlTransaction transaction=...
			}//while( !batchInserted )
		}

		/// <summary>
		/// Without a logs list, each machine name comes from parsing the file's name.
		/// </summary>
		public int Run( SqlConnection connection ) {
			return Run( connection, null );
		}

		/// <summary>
		/// When logs is given, it is indexed in step with the queued paths: logs[i] names the
		/// machine for the i-th path, so it needs at least as many entries. Returns the number of
		/// records in committed batches; a canceled run returns the count reached before it
		/// stopped.
		/// </summary>
		public int Run( SqlConnection connection, List<string> logs ) {
			m_totalRecords = 0;
			if( connection == null )
				throw new ArgumentNullException();

			reportDB = connection;

			Int32 totalIterarions = 0;
			try {
				if( m_logPaths.Count != 0 ) {
					if( pBar != null ) {
						pBar.ShowTitle( ResourceStrings.GetString30() );
						pBar.ShowProgress( 0, string.Empty );
						pBar.max = 100;
						currLogPath = 0;
					}
					Trace.TraceInformation( "Begin import" );
					// batchRecords runs across all files, so whatever is left is flushed once
					// after the loop.
					Int32 batchRecords = 0;
					for( Int32 i = 0; i < m_logPaths.Count; ++i ) {
						try {
							if( pBar != null ) {
								UpdatePB();
								currLogPath++;
								pBar.ShowTitle( string.Format( ResourceStrings.GetString28(), currLogPath.ToString(), m_logPaths.Count.ToString() ) );
								pBar.ShowProgress( 0, ResourceStrings.GetString33() );
							}

							// For a path ending in folder\file.gz, logFile is file.gz and
							// archivePath is folder. ParseEventFileName gets folder\file.gz and
							// must succeed, or the whole run stops with an ArgumentException.
							string logFile = Path.GetFileName( m_logPaths[ i ] );
							string archivePath = Path.GetFileName( Path.GetDirectoryName( m_logPaths[ i ] ) );
							string folderName = archivePath;
							string fullName = Path.Combine( archivePath, logFile );

							string machineName;
							uint recordCount, filterStartTime;
							DateTime timewritten, filterEnd;
							if( ELMLib.SafeRepository.ParseEventFileName( fullName, folderName, out machineName, out recordCount, out timewritten, out filterStartTime, out filterEnd ) == false )
								throw new ArgumentException( folderName, fullName );

							// This archive's stored range is deleted before its new records are
							// inserted, outside any transaction.
							if( m_hashEventsToDelete.ContainsKey( archivePath ) ) {
								// clears data for the log
								KeyValuePair<DateTime, DateTime> dateRange = m_hashEventsToDelete[ archivePath ];
								DeleteEvents( archivePath, dateRange.Key, dateRange.Value );
								m_hashEventsToDelete.Remove( archivePath );
							}

							//Archive ID
							int ArchiveID = GetArchiveId( archivePath, timewritten );

							// The name from the caller's list replaces the one parsed from the
							// file name.
							if( logs != null ) {
								folderName = Path.GetFileName( Path.GetDirectoryName( m_logPaths[ i ] ) );
								Tracer.TraceInfo( 20, i.ToString() + " Processing: " + logFile + ", corr. log file: " + logs[ i ] );
								machineName = logs[ i ];
							}

							machineName = machineName.Replace(
								ImportExportStrings.strReplaceArchiveFrom,
								ImportExportStrings.strReplaceArchiveTo );

							// Insert records
							string output_fnm = Path.GetFileNameWithoutExtension( m_logPaths[ i ] );
							// The control-file name is the file name without extension, cut at its
							// first dot, plus strExtControlFile, placed in the same directory. For
							// a.b.gz this gives a plus that extension; a name that starts with a
							// dot is not cut.
							if( output_fnm.IndexOf( '.' ) > 0 )
								output_fnm = output_fnm.Substring( 0, output_fnm.IndexOf( '.' ) ) + ImportExportStrings.strExtControlFile;
							else
								output_fnm += ImportExportStrings.strExtControlFile;

							output_fnm = Path.Combine( Path.GetDirectoryName( m_logPaths[ i ] ), output_fnm );

							// The readers are held in fields so the finally block can close them
							// even when parsing fails or the run is canceled.
							m_reader = new GzipFileReader( m_logPaths[ i ], tempFilesDir );
							m_streamReader = new StreamReader( m_reader.OpenDecompressed() );
							// Progress is shown as a percentage of stream bytes. rowCount is one
							// hundredth of the decompressed length, and each advance of that many
							// bytes moves the bar one step.
							if( pBar != null ) {
								this.i = 0;
								rowCount = m_streamReader.BaseStream.Length / 100;
								pBarCurrPosition = 0;
								pBar.ShowProgress( ResourceStrings.GetString31() );
							}
							ADChangeSecure ADSecureOpened = new ADChangeSecure();

							string UserName = string.Empty;
							string UserDomain = string.Empty;
							// If the domain parameters cannot be read, SIDs are not resolved
							// through AD and the SID string itself becomes the user name.
							bool secure = true;
							try {
								AD_Utils.GetDomainParameters( Environment.UserDomainName.ToString(), ref UserName,
									ref UserDomain );
							} catch {
								secure = false;
							}
							// The cutoff is now minus StoreRecDays, converted to UTC to match the
							// event times. With 30 days, anything written more than 30 days ago is
							// skipped.
							DateTime tm = DateTime.Now;
							tm = tm.AddDays( -1 * StoreRecDays );
							DateTime rm = tm.ToUniversalTime();
							Tracer.TraceInfo( 0, string.Format( ImportExportStrings.strImportTable, archivePath, machineName ) );

							// The cache opened on the control file maps (source, event ID) to a
							// description template. A missing entry leaves the record's
							// description as parsed.
							using( LogEntryCache resolver = new LogEntryCache( output_fnm ) ) {
								while( !m_streamReader.EndOfStream ) {
									String str = m_streamReader.ReadLine();
									NewEventLogRecord record = ParseRecord( str );
									DateTime eventTime = EventLogToDateTime( record.TimeWritten );

									if( DeleteOldRecs && eventTime < rm ) {
										continue;
									}
									ContainerSpec eventTypeInfo = resolver.GetEntry( new KeyValuePair<string, uint>( record.EventSource, record.EventID ) );
									if( eventTypeInfo != null && WriteDescriptions ) {
										record.CreateFullDescription( eventTypeInfo.Title.Replace( ImportExportStrings.strFormatParam, string.Empty ) );
									}

									if( pBar != null ) {
										UpdatePB();

										if( m_streamReader.BaseStream.Position - pBarCurrPosition >= rowCount ) {
											this.i++;
											pBarCurrPosition = m_streamReader.BaseStream.Position;
											pBar.ShowProgress( this.i );
										}
									}

									DataRow row = dtLogs.NewRow();
									// ArcID holds this run's running record count and LogID the
									// archive ID. The LOGSTR and LOGS_EXT rows below use the same
									// pair to point back to this row.
									row[ "ArcID" ] = m_totalRecords;
									row[ "LogID" ] = ArchiveID;
									row[ "OSType" ] = record.OSType;
									row[ "VersionMajor" ] = record.VersionMajor;
									row[ "VersionMinor" ] = record.VersionMinor;
									row[ "LogFile" ] = machineName;
									// Record numbers above Int32.MaxValue are stored as negatives:
									// 2147483648 becomes -(4294967295 - 2147483648) = -2147483647.
									// Any failure in this conversion stores 3.
									try {
										row[ "RecordNumber" ] = record.RecordNumber > Int32.MaxValue ?
											-( UInt32.MaxValue - record.RecordNumber ) : record.RecordNumber;
									} catch {
										row[ "RecordNumber" ] = 3;
									}
									row[ "MachineName" ] = record.Computer;
									string name = record.UserName;
									string domain = record.UserDomain;
									if( String.IsNullOrEmpty( domain ) )
										domain = ImportExportStrings.strValueNotSpecified;
									// SID-to-name lookups are cached in UserNames for the
									// importer's lifetime. An empty SID is cached under
									// strValueNotSpecified. A lookup that returns nothing stores
									// strValueNotSpecified as the name and sets this record's
									// domain to it too.
									if( String.IsNullOrEmpty( name ) ) {
										string sid = String.IsNullOrEmpty( record.Sid ) ? ImportExportStrings.strValueNotSpecified : record.Sid;
										if( !UserNames.ContainsKey( sid ) ) {
											name = secure ? ADSecureOpened.GetNameBySID( record.Sid, UserName ) : sid;
											if( String.IsNullOrEmpty( name ) ) {
												name = domain = ImportExportStrings.strValueNotSpecified;
											}
											UserNames.Add( sid, name );
										} else {
											name = ( string )UserNames[ sid ];
										}
									}
									if( name.Contains( "\\" ) ) {
										domain = name.Split( '\\' )[ 0 ];
										name = name.Split( '\\' )[ 1 ];
									}
									if( String.IsNullOrEmpty( domain ) )
										domain = Domain.GetCurrentDomain().Name;

									row[ "Executor" ] = name;

									row[ "Domain" ] = domain;
									row[ "EventTypeID" ] = record.EventType;
									row[ "EventSource" ] = record.EventSource;
									row[ "EventID" ] = record.EventID;
									row[ "EventCategory" ] = record.EventCategory;
									row[ "MachineTime" ] = eventTime;
									row[ "LocalTime" ] = eventTime.ToLocalTime();
									// Called before the row is added, so an override can still set
									// columns such as SID or LogonID.
									FillAdvancedRows( row, record );

									dtLogs.Rows.Add( row );

									// StrId numbers the record's strings from 0, in order.
									Int32 j = 0;
									foreach( string st in record.Strings ) {
										DataRow rowStrs = dtLogStrs.NewRow();
										rowStrs[ "ARCID" ] = m_totalRecords;
										rowStrs[ "LogID" ] = ArchiveID;
										rowStrs[ "StrId" ] = j++;

										string formattedStr = st;
										if( !string.IsNullOrEmpty( st ) ) {
											// Strings of 4000 characters or more are cut to their
											// first 3995 characters plus "...", 3998 in all.
											if( st.Length >= 4000 ) {
												formattedStr = st.Remove( 3995 ) + "...";
											}
										}
										if( formattedStr.Equals( "-" ) || formattedStr.Equals( "n/a" ) ) {
											formattedStr = ImportExportStrings.strValueSpecial;
										}
										rowStrs[ "Str" ] = formattedStr;

										dtLogStrs.Rows.Add( rowStrs );
									}

									if( m_insertDecriptions ) {
										DataRow rowDescr = dtLogExt.NewRow();
										rowDescr[ "ARCID" ] = m_totalRecords;
										rowDescr[ "LogID" ] = ArchiveID;
										rowDescr[ "Value" ] = record.FullDescription;

										dtLogExt.Rows.Add( rowDescr );
									}

									// The computers dictionary lives as long as the importer, so
									// each computer is sent to p_AddComputer once, with the batch
									// in which it first appears. The key is the short Computer
									// value, even when LongCompName is the name stored.
									if( !computers.ContainsKey( record.Computer ) ) {
										computers.Add( record.Computer, true );
										// OsType, sent as @Server, keeps the raw value whenever
										// the bit with value 8 is set and is 0 otherwise: 10 gives
										// 10, and 2 gives 0.
										ComputerRow cInfo = new ComputerRow() {
											ComputerName = String.IsNullOrEmpty( record.LongCompName ) ? record.Computer : record.LongCompName,
											VersionMajor = ( int )record.VersionMajor,
											VersionMinor = ( int )record.VersionMinor,
											Domain = record.Domain,
											OsType = ( ( record.OSType & 8 ) == 8 ||
														   ( record.OSType & 10 ) == 10 )
												? ( int )record.OSType : 0,
											RawOsType = ( int )record.OSType
										};
										m_arrComputersInfo.Add( cInfo );
									}

									batchRecords++;
									m_totalRecords++;

									// Inserting and clearing here keeps the cache at no more than
									// BatchSize records, however many files there are.
									if( batchRecords >= m_batchSize ) {
										if( pBar != null ) {
											UpdatePB();
											pBar.ShowProgress( ResourceStrings.GetString29() );
										}
										Insert();

										ClearDataCache();
										totalIterarions += batchRecords;
										batchRecords = 0;
										if( pBar != null )
											pBar.ShowProgress( ResourceStrings.GetString31() );
									}
								}
							}
						}
						finally {
							if( m_streamReader != null )
								m_streamReader.Close();
							if( m_reader != null )
								m_reader.Close2();
						}
					}

					// Flushes the last partial batch; the finally block below clears the cache
					// afterwards.
					if( batchRecords != 0 ) {
						if( pBar != null ) {
							UpdatePB();
							pBar.ShowTitle( ResourceStrings.GetString29() );
						}
						Insert();
						totalIterarions += batchRecords;
					}
				} else {
					Trace.TraceInformation( "No log files to import" );
				}
			} catch( Exception ) {
				// Any exception that arrives while bCancel is true, including the one from
				// UpdatePB, is swallowed, so Run returns the count committed so far.
				if( bCancel == false )
					throw;
			} finally {
				// Runs on every exit, so rows from a failed or canceled batch do not carry into
				// the next run.
				ClearDataCache();
			}

			return totalIterarions;
		}

		/// <summary>
		/// Calls p_DeleteEvents for one archive folder and time range, then traces the procedure's
		/// return value together with the folder name.
		/// </summary>
		private void DeleteEvents( string fldName, DateTime fromTime, DateTime toTime ) {
			SqlParameter param;
			using( SqlCommand command = new SqlCommand( "dbo.p_DeleteEvents", reportDB ) ) {
				command.CommandType = CommandType.StoredProcedure;
				// 172800 seconds is 48 hours.
				command.CommandTimeout = 172800;
				command.Parameters.Add( new SqlParameter( "@logFile", SqlDbType.NVarChar ) );
				command.Parameters.Add( new SqlParameter( "@startTime", SqlDbType.DateTime ) );
				command.Parameters.Add( new SqlParameter( "@endTime", SqlDbType.DateTime ) );

				param = new SqlParameter( "@retVal", SqlDbType.Int );
				param.Direction = ParameterDirection.ReturnValue;

				command.Parameters.Add( param );

				command.Parameters[ "@logFile" ].Value = fldName;
				command.Parameters[ "@startTime" ].Value = fromTime;
				command.Parameters[ "@endTime" ].Value = toTime;

				command.ExecuteNonQuery();

				Trace.TraceInformation( ImportExportStrings.strMessageDatabaseClean, param.Value, fldName );
				return;
			}
		}

		/// <summary>
		/// Setting a progress bar also clears any earlier cancel and creates the lock object that
		/// bCancel uses from then on.
		/// </summary>
		public ProgressBarF pBar {
			get {
				return m_pBar;
			}
			set {
				m_canceled = false;
				m_syncObject = new Object();

				m_pBar = value;
			}
		}

		/// <summary>
		/// Once a progress bar has been set, reads and writes go through m_syncObject, so another
		/// thread can cancel while Run is working.
		/// </summary>
		public bool bCancel {
			get {
				if( m_syncObject != null ) {
					lock( m_syncObject ) {
						{
							return m_canceled;
						}
					}
				} else {
					return m_canceled;
				}
			}
			set {
				if( m_syncObject != null ) {
					lock( m_syncObject ) {
						m_canceled = value;
						return;
					}
				} else {
					m_canceled = value;
				}
			}
		}

		/// <summary>
		/// Every call is guarded by pBar != null, so cancellation is checked only when a progress
		/// bar is set. The exception thrown here unwinds Run, whose catch swallows it because
		/// bCancel is true.
		/// </summary>
		private void UpdatePB() {
			if( bCancel ) {
				Trace.TraceWarning( ImportExportStrings.strUserCanceled );
				throw new Exception();
			}
		}

		/// <summary>
		/// Hook for subclasses to turn one decompressed line into a record; the default uses
		/// NewEventLogRecord.Parse.
		/// </summary>
		protected virtual NewEventLogRecord ParseRecord( string record ) {
			return NewEventLogRecord.Parse( record );
		}

		/// <summary>
		/// The default does nothing; overrides may fill extra LOGS columns for each event.
		/// </summary>
		protected virtual void FillAdvancedRows( DataRow eventRow, EventLogRecord record ) {}

		private string tempFilesDir;
		private string[] m_tableNames;
		private Hashtable UserNames = new Hashtable();
		private DateTime m_dateBegin, m_dateEnd;
		private List<ComputerRow> m_arrComputersInfo;

		private Boolean m_bDateFilter = false;

		private Dictionary<string, bool> computers = new Dictionary<string, bool>();
		private Dictionary<string, KeyValuePair<DateTime, DateTime>> m_hashEventsToDelete = new Dictionary<string, KeyValuePair<DateTime, DateTime>>();

		private List<string> m_logPaths = new List<string>();

		/// <summary>
		/// One pending p_AddComputer call. RawOsType carries the OS type as read, and OsType holds
		/// the filtered value.
		/// </summary>
		private struct ComputerRow {
			public string ComputerName;
			public string Domain;
			public int OsType;
			public int RawOsType;
			public int VersionMajor;
			public int VersionMinor;
		}

		private int m_timeOut = 900;
		private int m_batchSize = 4000;
		private int m_deadLockErrorCount = 5;
		private Boolean m_deleteOldRecs = false;
		private Boolean m_insertDecriptions = false;
		private int m_recstoredays = -1;
		private int m_recBlockSize = 50000;

		#region Progress_bar
		private ProgressBarF m_pBar;
		private Object m_syncObject;
		private bool m_canceled;
		private int currLogPath;
		#endregion

		#region _COMMON_CODE_
		private SqlConnection reportDB;
		private int m_totalRecords;

		#region Cache
		private DataTable dtLogs, dtLogStrs;
		private DataTable dtLogExt;

		private DataTable[] m_arrTables;

		#endregion
		#endregion _COMMON_CODE_

		/// <summary>
		/// Progress state for the current file: rowCount is the byte step per percent,
		/// pBarCurrPosition is the stream position at the last step, and i is the percent shown.
		/// </summary>
		private long rowCount;
		private long pBarCurrPosition;
		private int i;
		private GzipFileReader m_reader;
		private StreamReader m_streamReader;

		/// <summary>
		/// Reuses one command and its parameters for every pending computer, inside the caller's
		/// transaction.
		/// </summary>
		private void Insert_ComputerInfo( SqlTransaction tran ) {

			using( SqlCommand comp_inserter = new SqlCommand( "dbo.p_AddComputer", reportDB, tran ) ) {
				comp_inserter.CommandType = CommandType.StoredProcedure;
				comp_inserter.Parameters.Add( new SqlParameter( "@Machine", SqlDbType.NVarChar, 255 ) );
				comp_inserter.Parameters.Add( new SqlParameter( "@Domain", SqlDbType.NVarChar, 255 ) );
				comp_inserter.Parameters.Add( new SqlParameter( "@Server", SqlDbType.Int ) );
				comp_inserter.Parameters.Add( new SqlParameter( "@OSType", SqlDbType.Int ) );
				comp_inserter.Parameters.Add( new SqlParameter( "@VersionMajor", SqlDbType.Int ) );
				comp_inserter.Parameters.Add( new SqlParameter( "@VersionMinor", SqlDbType.Int ) );

				foreach( ComputerRow cInfo in m_arrComputersInfo ) {
					comp_inserter.Parameters[ "@Machine" ].Value = cInfo.ComputerName;
					comp_inserter.Parameters[ "@Domain" ].Value = cInfo.Domain;
					comp_inserter.Parameters[ "@Server" ].Value = cInfo.OsType;
					comp_inserter.Parameters[ "@OSType" ].Value = cInfo.RawOsType;
					comp_inserter.Parameters[ "@VersionMajor" ].Value = cInfo.VersionMajor;
					comp_inserter.Parameters[ "@VersionMinor" ].Value = cInfo.VersionMinor;
					comp_inserter.ExecuteNonQuery();
				}

				// Pending computers are dropped only after every call has succeeded.
				m_arrComputersInfo.Clear();
			}
		}
	}
}
