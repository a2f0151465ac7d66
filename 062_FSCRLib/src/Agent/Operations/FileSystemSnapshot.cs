/*
 * Takes a file-system snapshot of a server as a long-running agent operation and returns it in a
 * ServerSession. The worker builds an omit list from the task's lines and an ErrorHandler2 that
 * buffers audit errors and uses the task's access-error limit. It then creates a SnapshotCollector
 * that works in a temporary folder. Next it impersonates the local or supplied account, enables
 * the backup and security privileges and collects into a snapshot file under the operation's data
 * directory. Any exception ends the operation with Failure, and the token and temp folder are
 * released in the finally block.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ellavan;

using FSCRLib;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.ReportMakers;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Omits;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.ServerAnalysis;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.UFunctions;

namespace FSCRLib.Agent.Operations
{
    internal sealed class FileSystemSnapshot : SimpleLongOperation<SnapshotTask, ServerSession>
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

		private sealed class OperationThread : SimpleLongOperation<SnapshotTask, ServerSession>.OperationThread<FileSystemSnapshot>
		{
		    protected override void ThreadRun()
		    {
		        SnapshotTask snapshotTask = operation.param;
				ImpersonationToken token;
				TempPathCleaner trash;

				trash = null;
				token = null;
                ServerSessionData result = new ServerSessionData(new ServerSession());

				try 
				{					
					string sessionPath = Funcs.Combine(AgentConfigurator.OperationDataPath, operation.operationId.ToString());
					trash = new TempPathCleaner(Funcs.Combine(sessionPath, Globals.AgentTempSubDir));
                    string arcTempDir = trash.TempDir;
                    Funcs.CreateDirectory(arcTempDir);

                    List<Error> errors = new List<Error>();
                    IErrorListener errorListener = new ErrorsToList3(errors); 
				
					// Omit lines that fail to parse are reported to the same listener, tagged with
					// the server name, so they come back among the result's errors.
					OmitCollectList omits = new OmitCollectList(
                        snapshotTask.ManagedObjectName, 
                        OmitCollectList.ReadLines(
    						snapshotTask.OmitCollectLines, 
    						new ErrorsToList(snapshotTask.ServerName, errorListener)), false);

                    ErrorHandler2.Options dtOptions = new ErrorHandler2.Options();
                    dtOptions.SecurityAccessMode = SecurityInterceptor.TuneMode.None;
                    dtOptions.EnableAuditErrorBuffering = true;
                    dtOptions.AccessErrorLimit = snapshotTask.AccessErrorLimit;

                    ErrorHandler2 errorHandler = new ErrorHandler2(
						snapshotTask.ServerName, 
						errorListener, dtOptions);
                    
					SystemAclTuner2 audit = new SystemAclTuner2(SystemAclTuner2.SddlToAceList(true, string.Empty));
					
					SnapshotCollector collector = new SnapshotCollector(
						trash.TempDir,
						omits,
						errorHandler,
						audit,
						snapshotTask.Options);

					//local/domain user
					string fileName = ServerSessionData.ConstructSnapshotName();
					// The snapshot file is placed directly in the operation folder, outside the
					// temporary subfolder.
					string snapshotName = Funcs.Combine(sessionPath, fileName);

					if (snapshotTask.IsLocal)
					{
                        token = new ImpersonationToken(IntPtr.Zero);
					}
					else
					{
						System.Net.NetworkCredential cred = TokenProvider.SplitDomain(snapshotTask.UserAccount, sessioninterfaces.EllaVanEncription.Decrypt(snapshotTask.UserPassword));
						token = ImpersonateHelper.CreateImpersonationToken( cred.UserName, cred.Domain, cred.Password, NativeMethods.LOGON_TYPE_NEW_CREDENTIALS); 						
					}
					
					using (ImpersonationContext ctx = new ImpersonationContext(token))
					{
                        // Both privileges follow the same rule: thread level when a token handle
                        // exists, process wide through PrivilegeCounter otherwise.
                        string[] privileges=new string[] { NativeMethods.SE_BACKUP_NAME,  NativeMethods.SE_SECURITY_NAME};
						foreach (string priv in privileges) 
						{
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

						result.AddFileSystemSnapshot(
							collector.CollectUnsorted(
								snapshotTask.ServerName, snapshotTask.SpList, snapshotTask.MappedPaths, snapshotTask.PathBounds, snapshotName));				
					}

					// Errors are copied into the result only when collection finished without
					// throwing.
					foreach(Error err in errors)
					{
						result.AddError(err);
					}
					OperationResult.ResultStatus = ResultType.Success;
					OperationResult.ReturnedValueInternal = result.Session;
					return;

				}catch( Exception ex ) 
				{
					OperationResult.ResultStatus = ResultType.Failure;
					OperationResult.ResultException = new AgentOperationException(ex);
					return;
				}
				finally
				{
					// Runs on the success and failure paths alike, disposing the token before the
					// temp folder cleaner.
					if (token != null)
						token.Dispose();
					if (trash != null)
						trash.Dispose();
				}
			}
		}

		#endregion
	}
}
