/*
 * Keeps a per-managed-object list of database import errors, counts repeats of the same message,
 * and saves the list as XML beside the given path so other instances and processes see the same
 * counts. The constructor sets up a health-data writer for warnings and then loads any saved list.
 * AddError reloads the list from disk, merges the new exception, writes a warning and saves, all
 * under an in-process lock and a named mutex. With createWithMutex, the named mutex is held for
 * the object's lifetime, and Dispose saves the list and releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ELMLib.Helpers;
using Ellavan.UAVR.Common.EventLog;
using PrivaLio;
using sessioninterfaces;

namespace ELMLib
{
	[Serializable]
	public class DBImportErrors : IDisposable
	{
		private readonly IHealthDataProvider eventWriter;
		private readonly bool createWithMutex;
		/// <summary>
		/// Created only when createWithMutex is true and null otherwise; Dispose touches it only in
		/// that case.
		/// </summary>
		private readonly MutexHolder mutexHolder;

		private string managedObject = "";
		private string errorsPath = "";
		public List<DBImportError> Errors = new List<DBImportError>();

		public DBImportErrors(string moName, string path, bool createWithMutex)
		{
			this.managedObject = moName;
			this.errorsPath = path;
			this.createWithMutex = createWithMutex;
			if (createWithMutex)
			{
				// Taken here and held until Dispose, so other users of the same named mutex block
				// for this object's lifetime.
				this.mutexHolder = new MutexHolder(managedObject);
			}

			string logFilesPath = Path.Combine(ProductInfo.GetProductInfo().HealthStorage, moName);
			var eventWrapper = new EventLogWrapper(ProductInfo.GetProductInfo().EventLogSource, ProductInfo.GetProductInfo().EventLogName);
			this.eventWriter = new HealthDataProvider(eventWrapper, logFilesPath, Shared_Methods.ConvertEncodedManObjNameToNormal(moName));
			// The omit list comes from Configuration\omits.xml beside the executing assembly, not
			// from beside errorsPath.
			this.eventWriter.LoadOmitList(GetOmitListFilePath());

			Initialize();
		}

		private static string GetOmitListFilePath()
		{
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Configuration\omits.xml");
		}

		public DBImportErrors() { }

		public void AddError(Exception ex)
		{
			// The lock orders threads in this process; the holder from GetMutex orders processes.
			lock (this)
			{
				using (this.GetMutex())
				{
					// Reload first, so counts saved by another instance since the last read are
					// not overwritten by this object's older list.
					Initialize(this.errorsPath);
					// Messages are compared after {DBSERVER} becomes {SQLSERVER}, so "x
					// {DBSERVER}" and "x {SQLSERVER}" count as one error.
					DBImportError err = this.Errors.Find((DBImportError f) => f.Message == ex.Message.Replace("{DBSERVER}", "{SQLSERVER}"));
					if (err == null)
					{
						err = new DBImportError();
					}
					else
					{
						// Removing the entry and adding it back moves a repeated error to the end
						// of the list.
						this.Errors.Remove(err);
					}

					// Only a new entry (count 0) takes the message and stack trace, so a repeat
					// keeps the first stack trace; a third occurrence just moves the count from 2
					// to 3.
					if (err.OccuredCount == 0)
					{
						err.Message = ex.Message.Replace("{DBSERVER}", "{SQLSERVER}");
						err.StackTrace = ex.StackTrace;
					}

					err.OccuredCount++;
					this.Errors.Add(err);
					this.eventWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(string.Format(resources.E_KEY_BROWSESQL_4, (object)err.Message)));
					Save(this.errorsPath);
				}
			}
		}

        #region initializer

        /// <summary>
        /// Init instance with saved copy
        /// </summary>
        private void Initialize()
        {
	        using (this.GetMutex())
	        {
		        this.Initialize(this.errorsPath);
	        }
        }
		private void Initialize(string path)
		{
			// The file sits in the parent folder of path, e.g. path C:\data\x.cfg and object Srv
			// give C:\data\Srv_DBImportErrorsList.xml.
			string dbImportErrorsPath = Path.Combine(Directory.GetParent(path).FullName, string.Format(@"{0}_DBImportErrorsList.xml", this.managedObject));
			if (File.Exists(dbImportErrorsPath))
			{
				try
				{
					DBImportErrors errors = XmlUtility.XmlStr2Obj<DBImportErrors>(File.ReadAllText(dbImportErrorsPath));
					this.Errors = errors.Errors;
				}
				catch (Exception ex)
				{
					// An unreadable or invalid file is only traced, and Errors keeps its current
					// contents.
					Trace.TraceError(@"Cannt initialize DBInportErrors instance from {0}. Error:{1}", (object)path, (object)ex);
				}
			}
		}
        #endregion
        #region save
		/// <summary>
		/// Save state
		/// </summary>
		private void Save(string path)
		{
			string comString = XmlUtility.Obj2XmlStr(this);
			string dbImportErrorsPath = Path.Combine(Directory.GetParent(path).FullName, string.Format(@"{0}_DBImportErrorsList.xml", this.managedObject));
			string directoryName = Path.GetDirectoryName(dbImportErrorsPath);
			// Creates the folder on first save; a failure of the write itself is traced and not
			// thrown.
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			Trace.TraceInformation("Write DBImportErrors copy to {0}", new object[] { dbImportErrorsPath });
			try
			{
				File.WriteAllText(dbImportErrorsPath, comString);
				Trace.TraceInformation("Save DBImportErrors to {0} done success", dbImportErrorsPath);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Save DBImportErrors error {0}", new object[] { ex });
			}
		}

		#endregion initializer

		#region utilities

		/// <summary>
		/// Returns lock to synchronize the operation
		/// </summary>
		/// <returns></returns>
		private IDisposable GetMutex()
		{
			// With createWithMutex the named mutex is already held for the object's lifetime, so
			// each call gets the no-op holder; otherwise each call acquires the named mutex and
			// releases it on dispose.
			if (this.createWithMutex)
			{
				return new DummyMutexHolder();
			}
			return new MutexHolder(this.managedObject);
		}

		#endregion utilities

		private void Save()
		{
			using (this.GetMutex())
			{
				this.Save(this.errorsPath);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Save();

			if (createWithMutex)
			{
				mutexHolder.Dispose();
			}
		}

		#endregion IDisposable Members

		#region Nested type: DummyMutexHolder

		private class DummyMutexHolder : IDisposable
		{
			#region IDisposable Members

			public void Dispose()
			{
			}

			#endregion IDisposable Members
		}

		#endregion Nested type: DummyMutexHolder

		#region Nested type: MutexHolder

		private class MutexHolder : IDisposable
		{
			private readonly Mutex mutex;

			public MutexHolder(string managedObjectName)
			{
				bool createdNew;
				this.mutex = RegistryHelper.CreateMutex(true, string.Format(Strings.DBImportErrorsMutexName, (object)managedObjectName), out createdNew);
				// If the mutex already existed, WaitOne takes ownership and blocks until the
				// current owner releases it.
				if (!createdNew)
				{
					this.mutex.WaitOne();
				}
			}

			#region IDisposable Members

			public void Dispose()
			{
				// ReleaseMutex must run on the thread that acquired the mutex.
				this.mutex.ReleaseMutex();
			}

			#endregion IDisposable Members
		}

		#endregion Nested type: MutexHolder
	}
}
