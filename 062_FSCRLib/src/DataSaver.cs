using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using FSCRLib.ShareAnalysis;
using System.Diagnostics;

namespace FSCRLib
{
	internal class DataSaver : IDisposable
	{
		
		readonly object _syncRootWrite = new object();

		string _name;
		readonly EditionType _edition;
		readonly bool _saveOnDispose = true;
		IOutputConveyer<Error> _errorConveyer;
		readonly List<IErrorListener> _errorListeners = new List<IErrorListener>();
		ServerSession _session;
		List<BaseNode> _logStorages = new List<BaseNode>();
		
		ServerSessionData _sessionData;
		
		TempPathCleaner _tempPathCleaner;
		string _saveDir;
		string _tempPath;
		bool _auditAutoConfigRunning;
		/// <summary>Конструктор класса DataSaver
		/// </summary>
		public DataSaver(string saveDir, BaseNode node, string name, EditionType edition)
		{
			this._edition = edition;
			this._saveDir = saveDir;
			this._session = new ServerSession(node, edition, Funcs.Version);
			_sessionData = new ServerSessionData(_session);
			this._name = name;
			Directory.CreateDirectory(saveDir);
			// Sets _tempPath, which the cleaner created next depends on.
			ReCreateTempDir();
			this._tempPathCleaner = new TempPathCleaner(_tempPath);
			// Must come after the session data exists, since WriteError stores errors in it.
			_errorConveyer = new ConvEmp(this);
		}

		/// <summary>Конструктор класса DataSaver
		/// </summary>
		public DataSaver(string saveDir, string name, ServerSession session)
		{
			// A session passed in from outside is not saved again on Dispose, and no error
			// conveyer is created here.
			_saveOnDispose = false;
			this._edition = session.Edition;
			this._name = name;
			this._saveDir = saveDir;
			_session = session;
			_sessionData = new ServerSessionData(session);
			Directory.CreateDirectory(saveDir);
			ReCreateTempDir();
			this._tempPathCleaner = new TempPathCleaner(_tempPath);
		}
		/// <summary>
		/// Получает имя
		/// </summary>
		public string MOName { get { return _name; } }
		/// <summary>
		/// ПОлучает Edition
		/// </summary>
		public EditionType Edition { get { return this._edition; } }
		/// <summary>
		/// ПОЛучает Или УСтанаВлиВает Коллекцию ХраНилищ ЖурнаЛа
		/// </summary>
		public ICollection<BaseNode> LogStorages
		{
			get { return this._logStorages; }
			// The incoming collection is copied, so later changes to the caller's collection are
			// not seen.
			set { this._logStorages = new List<BaseNode>(value); }
		}
		/// <summary>Добавляет слушателя ошибок
		/// </summary>
		public void AddErrorListener(IErrorListener listener)
		{
			this._errorListeners.Add(listener);
		}

		/// <summary>
		/// УСтанаВлиВает ФильТР
		/// </summary>
		public void SetErrorFilter(IFilter<Error> filter)
		{
			// Each call wraps the current conveyer, so filters stack and the last one set runs
			// first. With the second constructor the conveyer is null until a filter is set, so
			// AddError fails there.
			this._errorConveyer = filter.CreateOutputConveyer(_errorConveyer);
		}
		/// <summary>
		/// ПОлучает Сведения О сеАнСе
		/// </summary>
		public ServerSessionData SessionData { get { return this._sessionData; } }
		/// <summary>
		/// ПОлучает ИМя серВераСеанСа КолРектОра
		/// </summary>
		public string ServerName { get { return _sessionData.ServerName; } }
		/// <summary>
		/// Получает объект сеанса
		/// </summary>
		public ServerSession Session { get { return _sessionData.Session; } }
		/// <summary>
		/// ПОЛучает ИдентифиКаТОр постОЯннОГо ХраНилищ агента
		/// </summary>
		public Guid AgentPersistentStorage
		{
			get { return this._sessionData.AgentPersistentStorage; }
			set { this._sessionData.AgentPersistentStorage = value; }
		}
		/// <summary>
		/// ПОлучает ЦелевОй узел
		/// </summary>
		public BaseNode Node
		{
			get { return this._sessionData.Node; }
		}
		/// <summary>
		/// Получает коллекцию путей общих ресурсов
		/// </summary>
		public Collection<SharePath> SharePaths
		{
			get { return _sessionData.SharePaths; }
		}
		/// <summary>
		/// ПОлучает Или УСтанаВлиВает оТСЛеживАемый ПОЛь через агент
		/// использоВался Или нет
		/// </summary>
		public bool LastAgentUse
		{
			get { return this._sessionData.LastAgentUse; }
			set { this._sessionData.LastAgentUse = value; }
		}
		/// <summary>
		/// ПОлучает Имена подПаПОК сеанСа
		/// </summary>
		public Collection<string> SubSessionDirs
		{
			get { return this._sessionData.SubSessionDirs; }
		}
		/// <summary>
		/// иНжекТит сведеНия О сеАнСе
		/// </summary>
		public void InjectSessionData(ServerSession session)
		{
			_sessionData.AddChangesFile(session.Changes);
			_sessionData.AddExistingEventLogFile(session.EventLogs);
			AddError(session.Errors);
			_sessionData.AddFileSystemSnapshot(session.FileSystemSnapshots);
		}
		/// <summary>Каталог для сохранения сеанса
		/// </summary>
		public string SaveToDir { get { return this._saveDir; } }
		/// <summary>Временный каталог
		/// </summary>
		public string TempPath { get => this._tempPath; set => this._tempPath = value; }

		/// <summary>
		/// ПОлучает Полное имя файла сеанСа
		/// </summary>
		public string SessionFullName { get { return Funcs.Combine(this._saveDir, _sessionData.SessionName); } }
		/// <summary>
		/// Получает полное имя файла ошибок
		/// </summary>
		public string ErrorFileFullName { get { return Funcs.Combine(_saveDir, _sessionData.ConstructErrorFileName()); } }
		/// <summary>
		/// Добавляет ошибку
		/// </summary>
		public void AddError(SeverityLevel level, string message)
		{
			AddError(new Error(level, _sessionData.ServerName, message));
		}
		/// <summary>
		/// Добавляет ошибку
		/// </summary>
		public void AddError(SeverityLevel level, IEnumerable<string> messages)
		{
			foreach (string message in messages)
				AddError(level, message);
		}
		/// <summary>
		/// Добавляет ошибку
		/// </summary>
		public void AddError(Error error)
		{
			// Every error passes through the conveyer chain; with no filter set, the first
			// constructor's ConvEmp hands it straight to WriteError.
			this._errorConveyer.Write(error);
		}
		/// <summary>Добавляет ошибки
		/// </summary>
		public void AddError<T>(IEnumerable<T> errors) where T : Error
		{
			foreach (T error in errors)
				AddError(error);
		}
		void WriteError(Error error)
		{
			// A listener that throws is traced and skipped, so one failing listener never stops
			// the others or the session from recording the error.
			foreach (IErrorListener listener in _errorListeners)
			{
				try
				{
					listener.Add(error);
				}

				catch (Exception ex)
				{
					Tracer.TraceFormatInfo(ApplicationText.dv, ex);
				}
			}
			// Listeners get the original error, but the session keeps a deep copy, so later
			// changes a listener makes to the object do not reach the saved error report.
			_sessionData.AddError(Funcs.DeepCopy(error));
		}

		/// <summary>
		/// Удаляет снимки файловой системы
		/// </summary>
		public void RemoveFileSystemSnapshots()
		{
			// Iterates over a copy of the snapshot list; each file is deleted on its own, a
			// failure is only traced, and the list is still cleared at the end even if some files
			// stayed on disk.
			foreach (var snapshot in new List<FileSystemSnapshotFile>(_sessionData.Session.FileSystemSnapshots))
			{
				try
				{
					string path = Funcs.Combine(_saveDir, snapshot.FileName);
					File.Delete(path);

				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo(ApplicationText.dr, snapshot.FileName, ex);
				}
			}

			_sessionData.ClearFileSystemSnapshotsList();
		}
		/// <summary>
		/// УдаЛЯет журнаЛы
		/// </summary>
		public void RemoveEventLogFiles()
		{
			// The list is copied before the loop so the session's own collection can change while
			// files are deleted; a failed delete is traced and the loop goes on, and the list is
			// cleared afterwards in any case.
			foreach (var eventLog in new List<EventLogFile>(SessionData.Session.EventLogs))
			{
				try
				{
					string path = Funcs.Combine(_saveDir, eventLog.FileName);
					File.Delete(path);

				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo(ApplicationText.dr, eventLog.FileName, ex);
				}
			}
			SessionData.ClearEventLogFilesList();
		}

		/// <summary>
		/// СОхраНЯет сеанС
		/// </summary>
		public void SaveSession(bool needLock)
		{
			lock (_syncRootWrite)
			{
				if (needLock)
				{
					// Only saves that close the session stamp the end time in UTC.
					_session.EndTime = DateTime.UtcNow;
				}
				// The error file name is added on every save, so repeated saves add it to the list
				// again.
				_session.ErrorFiles.Add(_sessionData.ConstructErrorFileName());
				ServerSessionLoader.SaveToFile(_session, SessionFullName);
				try
				{
					// Writing the error report is best effort: a failure is traced and the session
					// file already written stays.
					File.WriteAllText(ErrorFileFullName, SessionData.GetErrorText(this._name));
				}
				catch (Exception)
				{
					Trace.TraceError(ApplicationText.ds);
				}
			}
		}

		/// <summary>
		/// ЗагруЖает сеанС
		/// </summary>
		public void LoadSession(ServerSession session, bool fromDataScanner)
		{
			// Locks on the instance, not on _syncRootWrite; SaveSession takes its own lock inside.
			lock (this)
			{

				// The loaded session is deep copied so changes here do not reach the caller's
				// object.
				_session = Funcs.DeepCopy(session);
				_sessionData = new ServerSessionData(_session);
				if (fromDataScanner)
				{
					_session.StartTime = DateTime.UtcNow;
					try
					{
						// The source path uses the file name of the incoming session, while
						// SessionFullName uses the name built from the copy's session data.
						string f = Funcs.Combine(SaveToDir, session.FileName);

						// File.Move throws if the target already exists; the error is traced and
						// the save after it is skipped.
						File.Move(f, SessionFullName);
						SaveSession(true);
					}
					catch (Exception exc)
					{
						Tracer.TraceFormatInfo(ApplicationText.dd, session.FileName, exc);
					}
				}
			}
		}
		/// <summary>
		/// Получает текст ошибок
		/// </summary>
		public string GetErrorText()
		{
			return this._sessionData.GetErrorText(this._name);
		}
		/// <summary>
		/// Пересоздает временный каталог
		/// </summary>
		public void ReCreateTempDir()
		{
			_tempPath = Funcs.Combine(_saveDir, ApplicationText.TempDirName);
			try
			{
				// Deleting an old temp folder is best effort; CreateDirectory afterwards still
				// runs and does nothing if the folder stayed.
				if (Directory.Exists(_tempPath))
					Directory.Delete(_tempPath, true);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(ApplicationText.dq, _tempPath, ex);
			}

			Directory.CreateDirectory(_tempPath);
		}

		/// <summary>
		/// ПОлучает Или УСтанаВлиВает знаЧеНие,ОпреДелЯющее Выполняет ЛИ Сеанс сбОр
		/// скОнфигуРИрОВанныМ ауДИтОМ
		/// </summary>
		public bool AuditAutoConfigRunning
		{
			get { return this._auditAutoConfigRunning; }
			set { this._auditAutoConfigRunning = value; }
		}
		/// <summary>
		/// Выполняет зАдачи, СВяЗанные с ОсВОБОжДениеМ,
		/// ВОЗВратОМ Или СБРОСОМ неуПРавленНЫХ рЕсуРсОВ
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// ОсВОБождает РеСурСы
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				// Saving on dispose is wrapped so a failing save cannot keep the temp path cleaner
				// from being disposed.
				if (this._saveOnDispose)
					SaveSession(true);
			}
			catch (Exception exx)
			{
				Tracer.TraceFormatInfo(ApplicationText.dg, exx);
			}
			if (_tempPathCleaner != null)
				_tempPathCleaner.Dispose();
		}
		/// <summary>
		/// Получает слушателя ошибок
		/// </summary>
		public IErrorListener ErrorListener
		{
			get
			{
				// Created lazily once; the adapter feeds errors back through AddError, so they
				// pass the current filter chain.
				if (_errorListener == null)
					_errorListener = new ErrorListenerAdapter(this); return this._errorListener;
			}
		}
		ErrorListenerAdapter _errorListener;
		sealed class ConvEmp : IOutputConveyer<Error>
		{
			DataSaver _owner;
			/// <summary>
			/// Конструктор класса ConvEmp
			/// </summary>
			public ConvEmp(DataSaver owner)
			{
				_owner = owner;
			}
			/// <summary>
			/// Ничего не делает
			/// </summary>
			public void Flush()
			{
			}
			/// <summary>Записывает ошибку
			/// </summary>
			public void Write(Error error)
			{
				_owner.WriteError(error);
			}
		}
		sealed class ErrorListenerAdapter : IErrorListener
		{
			DataSaver _owner;
			/// <summary>
			/// Конструктор класса ErrorListenerAdapter
			/// </summary>
			public ErrorListenerAdapter(DataSaver owner)
			{
				_owner = owner;
			}
			/// <summary>Добавляет ошибку
			/// </summary>
			public void Add(Error error)
			{
				_owner.AddError(error);
			}
		}
	}
}
