/*
 * Collects security event log data from a local or remote server as a long-running agent operation
 * and returns it inside a ServerSession. The worker thread saves the task's backup-log settings to
 * the registry, makes a temporary folder under the operation's data directory and builds a
 * SecurityLogCollector. It then impersonates the current identity (local) or the supplied account
 * (remote), enables the security privilege and runs the collection. Setup failures end with
 * Failure, while a collection failure becomes an Error inside a Success result. EventTask is the
 * serializable parameter that carries the server, credentials, last seen events and backup
 * options.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Win32;
using Ellavan;

using FSCRLib;
using FSCRLib.DataCollectors.EventLog;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.ReportMakers;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Omits;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.TaskInfo;
using FSCRLib.Agent.Impl;
using FSCRLib.Agent.Impl2;
using FSCRLib.UFunctions;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.Agent.Operations
{
    internal sealed class EventCollectOperation : SimpleLongOperation<EventTask, ServerSession>
	{
		#region OperationProperties
		public override ReturnedValueType ReturnedValueType
		{
			get
			{
				return ReturnedValueType.XmlSerializable;
			}
		}
		#endregion
	
		#region AgentOperationBackgroundWorker

		protected override OperationThreadBase<ServerSession> GetImpl()
		{
			return new OperationThread(this);
		}

		private sealed class OperationThread : SimpleLongOperation<EventTask, ServerSession>.OperationThread<EventCollectOperation>
		{
		    protected override void ThreadRun()
		    {
		        EventTask eventTask = this.operation.param;

		        // If saving the backup settings fails, the error is only traced and collection
		        // continues.
		        try
                {
                    eventTask.WriteBackupLogSettings();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.ErrorLoadingBackupSettings, ex);
                }

                // The collector reports errors into this list through the listener, and the list
                // is added to the result after collection.
                ServerSessionData result = new ServerSessionData(new ServerSession());
                List<Error> errors = new List<Error>();
                IErrorListener errorListener = new ErrorsToList3(errors);
                TempPathCleaner trash = null;
				try
				{
					string sessionPath;
					SecurityLogCollector logCollector;
					// Errors during path, temp folder or collector setup end the operation with
					// Failure before any impersonation starts.
					try
					{
						// Data goes under OperationDataPath\<operationId>, and the temp subfolder
						// belongs to the TempPathCleaner, which is disposed in the outer finally.
						sessionPath = Funcs.Combine(AgentConfigurator.OperationDataPath, operation.operationId.ToString());
						trash = new TempPathCleaner(Funcs.Combine(sessionPath, Globals.AgentTempSubDir));
						Funcs.CreateDirectory(trash.TempDir);
						logCollector = new SecurityLogCollector(Globals.AgentRegistrySubKey, eventTask.IsLocal, trash.TempDir);
					}
					catch( Exception ex ) 
					{
						OperationResult.ResultStatus = ResultType.Failure;
						OperationResult.ResultException = new AgentOperationException(ex);
						return;
					}
					ImpersonationToken token = null;     				
					try
					{								
						// A token with a zero handle marks the local case, and the privilege loop
						// below uses that zero handle to choose the process-wide path.
						if (eventTask.IsLocal)
						{
							token = new ImpersonationToken(IntPtr.Zero);
						}
						else 
						{
							// The stored password is decrypted and the account is split into user
							// and domain; LOGON_TYPE_NEW_CREDENTIALS is the Windows logon type
							// whose credentials apply only to outbound network access.
							System.Net.NetworkCredential cred = TokenProvider.SplitDomain(eventTask.UserAccount, sessioninterfaces.EllaVanEncription.Decrypt(eventTask.UserPassword));
							token = ImpersonateHelper.CreateImpersonationToken( cred.UserName, cred.Domain, cred.Password, NativeMethods.LOGON_TYPE_NEW_CREDENTIALS); 						
						}

						using (ImpersonationContext ctx = new ImpersonationContext(token))
						{
							string[] privileges=new string[] {NativeMethods.SE_SECURITY_NAME};
							foreach (string priv in privileges) 
							{
								// With a real token, the privilege is set on the impersonating
								// thread and a refusal is only traced; without one, it is set
								// through the shared PrivilegeCounter instance.
								if (token.TokenHandle != IntPtr.Zero)
								{
									bool set = true;
									PrivilegeCounter.SetThreadPrivileges(priv, ref set);
									if (!set)
									{
										Tracer.TraceFormatInfo("Unable to acquire required security privilege '{0}'", priv);
									}
								}
								else
								{
									PrivilegeCounter.GetInstance().SetPrivileges(priv, true);
								}
							}
						
							// Collection runs inside the impersonation scope, so the server's log
							// is read under the chosen identity.
							result.AddExistingEventLogFile(logCollector.EventCollect(eventTask.ServerName, eventTask.LastEventList, sessionPath, eventTask.Audit, eventTask.ReportAuditAceChanges, errorListener));				
						}

						// Reached only if collection did not throw, and the gathered errors are
						// added together.
						result.AddError(errors);
					}
					catch( Exception ex ) 
					{
						// A collection failure is traced and stored as an Error for the server, so
						// the caller finds it in the returned session instead of a failed result.
						string constructedMessage = Resources.EventlogCollectionError;
						Tracer.TraceFormatInfo(constructedMessage, eventTask.ServerName, ex);
						result.AddError(new Error(SeverityLevel.Error, eventTask.ServerName, Funcs.Formatter(constructedMessage, eventTask.ServerName, ex.Message)));
					}
					finally
					{
						// The token is disposed after the impersonation context has ended, also
						// when collection threw.
						if (token != null)
							token.Dispose();
					}
					// Success is reported even after a collection error, and such errors travel
					// inside the session.
					OperationResult.ResultStatus = ResultType.Success;
					OperationResult.ReturnedValueInternal = result.Session;
				}
				finally
				{
					// Runs whether collection succeeded, failed or setup returned early.
					if (trash != null)
						trash.Dispose();
				}
			}
		}

		#endregion
	}

    /// <summary>
    /// Serializable task parameter; by default ProcessBackupLogs is true, CleanAutoBackupLogs is 0
    /// and LastEventList is empty.
    /// </summary>
    [Serializable]
    public class EventTask
    {
        public EventTask() {}

        /// <summary>
        /// Before serializing, LastEventList is replaced by a Collection backed by a new List copy
        /// of its items, rather than whatever list the existing Collection wrapped.
        /// </summary>
        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (lastEventList != null)
            {
                lastEventList = new Collection<LastEventInfo>(new List<LastEventInfo>(lastEventList));
            }
        }

	    private string serverName;
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        private bool isLocal;
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        private ProcessingMode procMode;
        public ProcessingMode ProcMode
        {
            get { return procMode; }
            set { procMode = value; }
        }

        private string managedObjectName;
        public string ManagedObjectName
        {
            get { return managedObjectName; }
            set { managedObjectName = value; }
        }

        /// <summary>
        /// The getter turns a null field into an empty collection, so callers never receive null
        /// even if deserialization left the field unset.
        /// </summary>
        private Collection<LastEventInfo> lastEventList = new Collection<LastEventInfo>();
        public Collection<LastEventInfo> LastEventList
        {
            get
            {
                if (lastEventList == null)
                {
                    lastEventList = new Collection<LastEventInfo>();
                }
                return lastEventList;
            }
        }

        private bool processBackupLogs = true;
        public bool ProcessBackupLogs
        {
            get { return processBackupLogs; }
            set { processBackupLogs = value; }
        }

        private int cleanAutoBackupLogs;
        public int CleanAutoBackupLogs
        {
            get { return cleanAutoBackupLogs; }
            set { cleanAutoBackupLogs = value; }
        }

        /// <summary>
        /// Reads both values from the product registry key under HKLM. Missing values default to 0
        /// and 1, which turns processing on, and a missing key leaves the current values unchanged.
        /// </summary>
        public void ReadBackupLogSettings()
        {
            string key = Funcs.GetProductRegistryKey(Globals.ProductCode);
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key, false);
            if (regkey != null)
            {
                cleanAutoBackupLogs = (Int32)regkey.GetValue(ImplConstants.cleanAutoBackupLogs, 0);
                processBackupLogs = (Int32)regkey.GetValue(ImplConstants.processBackupLogs, 1) == 1;
            }
        }

        /// <summary>
        /// Writes both values as DWORDs to the agent key under HKLM, creating the key if needed,
        /// with processBackupLogs stored as 1 or 0. Any error, including a null key, is traced and
        /// not thrown.
        /// </summary>
        public void WriteBackupLogSettings()
        {
            try
            {
                string key = Funcs.GetProductRegistryKey(Globals.AgentRegistrySubKey);
                RegistryKey regkey = Registry.LocalMachine.CreateSubKey(key);
                if (regkey == null) throw new ArgumentException(key);

                regkey.SetValue(ImplConstants.cleanAutoBackupLogs, cleanAutoBackupLogs, RegistryValueKind.DWord);
                regkey.SetValue(ImplConstants.processBackupLogs, processBackupLogs?1:0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(Resources.ErrorLoadingBackupSettings, ex);
            }
        }

        private int audit;
        public int Audit
        {
            get { return audit; }
            set { audit = value; }
        }

        private bool reportAuditAceChanges;
        public bool ReportAuditAceChanges
        {
            get { return reportAuditAceChanges; }
            set { reportAuditAceChanges = value; }
        }

        private int speedLimit;
        public int SpeedLimit
        {
            get { return speedLimit; }
            set { speedLimit = value; }
        }

        private string userAccount;

        public string UserAccount
        {
            get { return userAccount; }
            set { userAccount = value; }
        }

        /// <summary>
        /// Holds the encrypted form, which is decrypted just before logon in the remote case.
        /// </summary>
        private string userPassword;

        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }
    }
}
