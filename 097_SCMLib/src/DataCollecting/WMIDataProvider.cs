/*
 * Gathers WMI instances from the root\CIMV2 namespace of one computer, running one SELECT query
 * per newline-separated class name and handing each instance to the caller as a RecordBuilder. The
 * constructor builds a scope that all searchers share, optionally with explicit credentials, and
 * queues one searcher per class. GetData then runs the searchers lazily in that order. A class on
 * the omit list yields a failed placeholder record instead of being queried. Query failures are
 * either traced quietly or passed to the error handler, and objects that fail conversion are
 * reported and skipped.
 */
using Ellavan.WSA.Common;
using SCMLib.Impersonation;
using SCMLib.Omits;
using SCMLib.Properties;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;

namespace SCMLib.DataCollecting
{
	internal class WMIDataProvider : ServerInfoProvider
	{
		/// <summary>
		/// Scope shared by every searcher created in the constructor.
		/// </summary>
		protected readonly ManagementScope _defaultScope;

		/// <summary>
		/// Searchers are kept in class order; GetData disposes each one as it finishes with it, and
		/// Dispose goes over all of them again.
		/// </summary>
		protected LinkedList<ManagementObjectSearcher> _searches = new LinkedList<ManagementObjectSearcher>();

		private string _omitTitle = string.Empty;

		/// <summary>
		/// Class names in the same order as _searches; entry 0 decides the omit title.
		/// </summary>
		private List<string> _classList = new List<string>();

		/// <summary>
		/// Every instance of each listed class (no condition).
		/// </summary>
		public WMIDataProvider(string computerName, NetworkCredential credential, ErrorHandler handler, string wmiClass, OmitCollectList omits, ICancellationToken cancellationToken)
			: this(computerName, credential, handler, wmiClass, omits, null, cancellationToken)
		{
		}

		public WMIDataProvider( string computerName, NetworkCredential credential, ErrorHandler handler, string wmiClass, OmitCollectList omits, string query, ICancellationToken cancellationToken)
			: base(computerName, handler, omits, cancellationToken) 
        {
			// For example, "Win32_BIOS" and "Win32_Processor" separated by a newline give two
			// entries, and blank lines are dropped.
			string[] array = wmiClass.Split(new string[1]
			{
				Environment.NewLine
			}, StringSplitOptions.RemoveEmptyEntries);
			ManagementPath path = new ManagementPath
			{
				NamespacePath = "root\\CIMV2",
				Server = computerName
			};
			_defaultScope = new ManagementScope(path, null);
			// Credentials are set only when supplied and not a service account; otherwise the
			// scope keeps its default connection identity.
			if (credential != null && !ImpersonateHelper.IsServiceAccount(credential))
			{
				_defaultScope.Options.Username = credential.UserName;
				_defaultScope.Options.Password = credential.Password;
			}
			for (int i = 0; i < array.Length; i++)
			{
				// The condition is null in the unconditioned overload, so every instance of the
				// class is selected.
				_searches.AddLast(new ManagementObjectSearcher(_defaultScope, new SelectQuery(array[i], query)));
				_classList.Add(array[i]);
			}
			// Must run after the loop because it reads _classList[0].
			DetectOmitTitle();
		}

		public override string NameSpace 
		{
			get
			{
				return "strFQServerWMINamespace";
			}
		}

		public override string[] WMIClassList 
		{
			get
			{
				return _classList.ToArray();
			}
		}

		public override void Init()
		{
		}

		public override string ToString()
		{
			string arg = "strCollectedClassArray";
			return string.Format(arg, _omitTitle);
		}

		/// <summary>
		/// Runs as an iterator, so no query executes until the caller enumerates, and only up to
		/// the point where the caller stops.
		/// </summary>
		public override IEnumerable<RecordBuilder> GetData()
		{
			foreach (ManagementObjectSearcher searcher in _searches)
			{
				using (searcher)
				{
					ManagementObjectCollection records = null;
					string className = ((SelectQuery)searcher.Query).ClassName;
					// An omitted class is never queried; the caller gets a single record marked
					// failed.
					if (IsObjMatchToOmit(className))
					{
						RecordBuilder omittedRecord = new RecordBuilder(_serverName, searcher.Scope.Path.NamespacePath, className);
						omittedRecord.IsFailed = true;
						yield return omittedRecord;
						continue;
					}

					RecordBuilder record = null;
					try
					{
						// Any WMI error surfaces here, because TestSearcher reads the first result
						// inside this try.
						records = TestSearcher(searcher);
					}
					catch (Exception e)
					{
						string logMessage = string.Format("strWMIExceptionLogMessage", Environment.NewLine, e.ToString(), searcher.Scope.Path.Path, searcher.Query.QueryString);
						// Takes the class name from the upper-cased query text rather than from
						// the SelectQuery.
						string failedClassName = searcher.Query.QueryString.ToUpper().Replace("strSelectWildcard", string.Empty).Trim();
						record = new RecordBuilder(_serverName, searcher.Scope.Path.NamespacePath, failedClassName, true);

						// A missing namespace or class is only traced and skips the handler, but
						// its failed record is still yielded below.
						if (IsMissingNamespaceOrClass(e))
						{
							Tracer.TraceInfo(logMessage);
						}
						else
						{
							string error = string.Format(Resources.WMIProvError, (!string.IsNullOrEmpty(e.Message)) ? e.Message : Resources.UnknownError, (!(searcher.Query is SelectQuery)) ? searcher.Query.QueryString : ((SelectQuery)searcher.Query).ClassName);
							error = AppendUnsupportedClassHint(error, (searcher.Query as SelectQuery)?.ClassName, e);
							// The log message is traced only when the handler returns true.
							if (_errorHandler(error, GetVaildErrorCodeFromException(e), record, ToString()))
							{
								Tracer.TraceInfo(logMessage);
							}
						}
					}
					// Null here means the query threw; the failed record, if any, is yielded in
					// place of results.
					if (records == null)
					{
						if (record != null)
						{
							yield return record;
						}
						continue;
					}

					using (records)
					{
						foreach (ManagementBaseObject current in records)
						{
							using (current)
							{
								RecordBuilder record2;
								try
								{
									// The conversion from the WMI object may throw; that object is
									// then reported and skipped, and the remaining objects are
									// still read.
									record2 = (RecordBuilder)current;
								}
								catch (Exception ex)
								{
									string logMessage2;
									string error2;
									// Building the message calls current.ToString(), which can
									// throw as well, so a fallback message without the object text
									// is used.
									try
									{
										logMessage2 = string.Format("strWMIExceptionLogMessageUnknownObj", Environment.NewLine, ex.ToString(), searcher.Scope.Path.Path, searcher.Query.QueryString, current.ToString());
										error2 = string.Format(Resources.WMIProvError, ex.Message, current.ToString());
									}
									catch
									{
										logMessage2 = string.Format("strWMIExceptionLogMessage", Environment.NewLine, ex.ToString(), searcher.Scope.Path.Path, searcher.Query.QueryString);
										error2 = string.Format(Resources.WMIProvError, ex.Message, "strUnknownWMIObject");
									}
									if (_errorHandler(error2, GetVaildErrorCodeFromException(ex), new RecordBuilder(_serverName, searcher.Scope.Path.NamespacePath, ((SelectQuery)searcher.Query).ClassName), ToString()))
									{
										Tracer.TraceInfo(logMessage2);
									}
									continue;
								}
								// A record already failed by conversion stays failed; otherwise
								// the omit match decides.
								bool flag = IsObjMatchToOmit(record2);
								if (!record2.IsFailed)
								{
									record2.IsFailed = flag;
								}
								yield return record2;
							}
						}
					}
				}
			}
		}

		private string AppendUnsupportedClassHint(string message, string className, Exception exception)
		{
			// The hint is added only when both the HResult and the exact class name match.
			if (exception.HResult == -2146233087 && className == "UNSUPPORTED_CLASS")
			{
				message = message + Environment.NewLine + "strPreview";
			}
			return message;
		}

		/// <summary>
		/// Enumerating the first element forces the query to run now, so errors land in the
		/// caller's try block instead of during later enumeration. Overridable.
		/// </summary>
		protected virtual ManagementObjectCollection TestSearcher(ManagementObjectSearcher searcher)
		{
			ManagementObjectCollection objects = searcher.Get();
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = objects.GetEnumerator())
            {
                enumerator.MoveNext();
            }

			return objects;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (ManagementObjectSearcher search in _searches)
				{
					search.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// True only for a ManagementException whose code is InvalidNamespace or InvalidClass.
		/// </summary>
		private static bool IsMissingNamespaceOrClass(Exception exception)
		{
			if (!(exception is ManagementException))
			{
				return false;
			}
			if (((ManagementException)exception).ErrorCode == ManagementStatus.InvalidNamespace)
			{
				return true;
			}
			return ((ManagementException)exception).ErrorCode == ManagementStatus.InvalidClass;
		}

		/// <summary>
		/// The checks run in sequence, so a class in several lists gets the last matching title. If
		/// no list contains the class, the title stays empty.
		/// </summary>
		private void DetectOmitTitle()
		{
			string item = _classList[0];
			if (Resources.HardwareAndSystemDrivesClassList.Contains(item))
			{
				_omitTitle = "strHWAndSystemDrivesOmitTitle";
			}
			if (Resources.ServicesClassList.Contains(item))
			{
				_omitTitle = "strServiceOmitTitle";
			}
			if (Resources.GeneralComputerSettingsClassList.Contains(item))
			{
				_omitTitle = "strGeneralComputerSettingsOmitTitle";
			}
		}
	}
}
