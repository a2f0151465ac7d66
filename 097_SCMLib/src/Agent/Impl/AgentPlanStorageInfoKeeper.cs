/*
 * Keeps one storage record per plan id, holding a health-log queue and an activity queue together
 * with the HTTP bulk outputs that upload them. Update builds a plan's record on first sight and
 * reconfigures it in place afterwards. A new record sits in pendingPlanStorages while its
 * storages, uploader registrations and SIT uploader entry are created, then moves into
 * planStorages. CleanEmptyPlanStorages drops plans absent from the current plan list once both
 * their queues are empty, deleting their data folders. The pendingPlanStorages lock serializes
 * creation, reconfiguration and cleanup; the planStorages lock guards lookups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib.Agent.Http.Impl;
using SCMLib.HostImpl;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Agent.Impl
{
	internal class AgentPlanStorageInfoKeeper : IDisposable
	{
		/// <summary>
		/// Fully built plan records keyed by plan id with ordinal comparison, so ids differing only
		/// in case are separate plans.
		/// </summary>
		private readonly Dictionary<string, AgentPlanStorageInfo> planStorages = new Dictionary<string, AgentPlanStorageInfo>(StringComparer.Ordinal);
		/// <summary>
		/// Holds a plan record only while Update is building it; if creation throws, the entry
		/// stays here and the next Update for that id reuses it.
		/// </summary>
		private readonly Dictionary<string, AgentPlanStorageInfo> pendingPlanStorages = new Dictionary<string, AgentPlanStorageInfo>(StringComparer.Ordinal);

		private readonly SitUploader sitDataUploader;

		private readonly HttpUploaderManager uploaderManager;

		public AgentPlanStorageInfoKeeper(HttpUploaderManager manager, SitUploader sitUploader)
		{
			sitDataUploader = sitUploader;
			uploaderManager = manager;
		}

		/// <summary>
		/// Sees only plans whose creation has finished; a plan still being built in Update is not
		/// found.
		/// </summary>
		public bool TryFindPlanStorageInfo(string planId, out AgentPlanStorageInfo planStorageInfo)
		{
			lock (planStorages)
			{
				return planStorages.TryGetValue(planId, out planStorageInfo);
			}
		}

		public void CleanEmptyPlanStorages(IEnumerable<string> presentPlans)
		{
			// Uses the same ordinal comparison as the dictionaries; duplicate ids in the input
			// collapse into one entry.
			HashSet<string> presentPlansSet = new HashSet<string>(presentPlans, StringComparer.Ordinal);
			List<AgentPlanStorageInfo> planList;
			lock (pendingPlanStorages)
			{
				// Takes a snapshot list so the loop below can remove entries from planStorages
				// without changing the collection being enumerated.
				planList = planStorages.Values
					.Where(planStorage => !presentPlansSet.Contains(planStorage.PlanId)).ToList();
			}

			foreach (AgentPlanStorageInfo planStorageInfo in planList)
			{
				try
				{
					lock (pendingPlanStorages)
					{
						// A plan that still has queued data is kept and checked again on a later
						// call. Otherwise the uploaders are removed first, then the record is
						// disposed, its folders deleted, and only then is it dropped from the
						// dictionary.
						if (planStorageInfo.ActivityQueueStorage.IsEmpty && planStorageInfo.HealthLogQueueStorage.IsEmpty)
						{
							uploaderManager.Remove(planStorageInfo.PlanId);
							planStorageInfo.Dispose();

							CleanEmptyAuditDataFolder(planStorageInfo.PlanId);
							CleanEmptyErrorDataFolder(planStorageInfo.PlanId);

							planStorages.Remove(planStorageInfo.PlanId);
						}
					}
				}
				catch (Exception ex)
				{
					// A failure for one plan is traced and the loop moves on to the next; if it
					// happened before the Remove, the plan stays registered and is retried next
					// time.
					Tracer.TraceFormatInfo(AgentResource.AgentPlanStorageInfoKeeperError, planStorageInfo.PlanId, ex);
				}
			}
		}

		/// <summary>
		/// Deletes the plan's audit-data folder recursively. A missing folder is a no-op, and
		/// delete errors are traced rather than thrown, so cleanup of the remaining plans
		/// continues.
		/// </summary>
		private void CleanEmptyAuditDataFolder(string planId)
		{
			string planAuditDataPath = AgentConfigurator.GetPlanAuditDataPath(planId);
			if (Directory.Exists(planAuditDataPath))
			{
				try
				{
					Directory.Delete(planAuditDataPath, true);
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo(AgentResource.AgentPlanStorageInfoCleanError, planId, planAuditDataPath, ex);
				}
			}
		}

		/// <summary>
		/// Same as the audit-data cleanup, for the folder that CreatePlanStorages uses as the
		/// health-log queue path.
		/// </summary>
		private void CleanEmptyErrorDataFolder(string planId)
		{
			string planErrorDataPath = AgentConfigurator.GetPlanErrorDataPath(planId);
			if (Directory.Exists(planErrorDataPath))
			{
				try
				{
					Directory.Delete(planErrorDataPath, true);
				}
				catch (Exception ex)
				{
					Tracer.TraceFormatInfo(AgentResource.AgentPlanStorageInfoCleanError, planId, planErrorDataPath, ex);
				}
			}
		}

		/// <summary>
		/// An existing plan is reconfigured under the pending lock, so this cannot interleave with
		/// cleanup disposing it. A new plan is built under the pending lock and published under the
		/// planStorages lock, always taken in that order.
		/// </summary>
		public void Update(string planId, PlanConfig.Version3.AgentPlanConfig planConfig, int maxBulkSize, IErrorListener errorListener)
		{
			AgentPlanStorageInfo agentPlanStorageInfo;
			bool flag;
			lock (planStorages)
			{
				flag = planStorages.TryGetValue(planId, out agentPlanStorageInfo);
			}

			if (flag)
			{
				lock (pendingPlanStorages)
				{
					UpdatePlanStorages(agentPlanStorageInfo, planConfig, maxBulkSize, errorListener);
				}
				return;
			}
			lock (pendingPlanStorages)
			{
				if (!pendingPlanStorages.TryGetValue(planId, out agentPlanStorageInfo))
				{
					agentPlanStorageInfo = new AgentPlanStorageInfo(planId);
					pendingPlanStorages.Add(planId, agentPlanStorageInfo);
				}

				CreatePlanStorages(agentPlanStorageInfo, planConfig, maxBulkSize, errorListener);

				pendingPlanStorages.Remove(planId);
				lock (planStorages)
				{
					planStorages.Add(planId, agentPlanStorageInfo);
				}
			}
		}

		/// <summary>
		/// Pushes the current error listener, chunk sizes, bulk size and host endpoint into an
		/// already built record, once for the health-log side and once for the activity side.
		/// </summary>
		private void UpdatePlanStorages(AgentPlanStorageInfo planStorageInfo, PlanConfig.Version3.AgentPlanConfig planAgentConfig, int maxBulkSize, IErrorListener errorListener)
		{
			(planStorageInfo.HealthLogQueueStorageOption.ErrorHandler as StorageErrorHandler).ErrorListener = errorListener;
			// Move chunk size takes the reader block size, the same pairing used at creation.
			planStorageInfo.HealthLogQueueStorage.MoveChunkSize = planAgentConfig.HealthLogStorage.ReaderStorageBlockAr;
			planStorageInfo.HealthLogQueueStorage.ReaderChunkSize = planAgentConfig.HealthLogStorage.ReaderStorageBlockAr;
			planStorageInfo.HealthLogQueueStorage.WriterChunkSize = planAgentConfig.HealthLogStorage.WriterStorageBlockAr;

			UploadOutputOptions healtUploadOptions = new UploadOutputOptions
			{
				BulkSize = maxBulkSize
			};
			string storageId = TaskMonitor.GetHealthStorageId(planStorageInfo.PlanId);
			// The last argument is the negation of the plan's Active flag, so the uploader is told
			// when the plan is inactive.
			uploaderManager.Update(storageId, healtUploadOptions, errorListener, !planAgentConfig.Active);
			
			// The host address and port may change between configurations, so the output is
			// re-pointed on every update.
			planStorageInfo.HealthUploadOutput.SetHostEndpoint(planAgentConfig.HostAddress, planAgentConfig.HostPort);

			(planStorageInfo.ActivityQueueStorageOption.ErrorHandler as StorageErrorHandler).ErrorListener = errorListener;
			planStorageInfo.ActivityQueueStorage.MoveChunkSize = planAgentConfig.ActivityQueueStorage.ReaderStorageBlockAr;
			planStorageInfo.ActivityQueueStorage.ReaderChunkSize = planAgentConfig.ActivityQueueStorage.ReaderStorageBlockAr;
			planStorageInfo.ActivityQueueStorage.WriterChunkSize = planAgentConfig.ActivityQueueStorage.WriterStorageBlockAr;

			UploadOutputOptions activityUploadOptions = new UploadOutputOptions
			{
				BulkSize = maxBulkSize
			};
			string activityStorageId = TaskMonitor.GetActivityStorageId(planStorageInfo.PlanId);
			uploaderManager.Update(activityStorageId, activityUploadOptions, errorListener, !planAgentConfig.Active);

			planStorageInfo.AuditUploadOutput.SetHostEndpoint(planAgentConfig.HostAddress, planAgentConfig.HostPort);
		}

		/// <summary>
		/// Health-log data lives in the plan's error-data folder and activity data in its
		/// audit-data folder, the same folders the cleanup methods delete. Each queue's IO is
		/// registered with the uploader manager under an id derived from the plan id, and the plan
		/// is registered with the SIT uploader.
		/// </summary>
		private void CreatePlanStorages(AgentPlanStorageInfo planStorageInfo, PlanConfig.Version3.AgentPlanConfig planConfig, int maxBulkSize, IErrorListener errorListener)
		{
			planStorageInfo.HealthLogQueueStorageOption = new TwinStorageManagerOptions
			{
				Path = AgentConfigurator.GetPlanErrorDataPath(planStorageInfo.PlanId),
				ErrorHandler = new AuditArchiveQueueErrorHandler(errorListener),
				ReverseRead = false,
				MoveChunkSize = planConfig.HealthLogStorage.ReaderStorageBlockAr,
				ReaderChunkSize = planConfig.HealthLogStorage.ReaderStorageBlockAr,
				WriterChunkSize = planConfig.HealthLogStorage.WriterStorageBlockAr,
				AutoMoveItems = true
			};

			planStorageInfo.HealthUploadOutput = new HttpHealthBulkOutput(planConfig.HostAddress, planConfig.HostPort, planStorageInfo.PlanId);
			UploadOutputOptions healthUploadOptions = new UploadOutputOptions
			{
				BulkSize = maxBulkSize
			};
			string storageId = TaskMonitor.GetHealthStorageId(planStorageInfo.PlanId);
			uploaderManager.Add(storageId, planStorageInfo.HealthLogQueueIo, planStorageInfo.HealthUploadOutput, healthUploadOptions, new ErrorTracer());

			planStorageInfo.ActivityQueueStorageOption = new TwinStorageManagerOptions
			{
				Path = AgentConfigurator.GetPlanAuditDataPath(planStorageInfo.PlanId),
				ErrorHandler = new AuditArchiveQueueErrorHandler(errorListener),
				ReverseRead = false,
				MoveChunkSize = planConfig.ActivityQueueStorage.ReaderStorageBlockAr,
				ReaderChunkSize = planConfig.ActivityQueueStorage.ReaderStorageBlockAr,
				WriterChunkSize = planConfig.ActivityQueueStorage.WriterStorageBlockAr,
				AutoMoveItems = true
			};

			planStorageInfo.AuditUploadOutput = new HttpActivityBulkOutput(planConfig.HostAddress, planConfig.HostPort, planStorageInfo.PlanId);
			UploadOutputOptions activityUploadOptions = new UploadOutputOptions
			{
				BulkSize = maxBulkSize
			};
			string activityStorageId = TaskMonitor.GetActivityStorageId(planStorageInfo.PlanId);
			uploaderManager.Add(activityStorageId, planStorageInfo.ActivityQueueIo, planStorageInfo.AuditUploadOutput, activityUploadOptions, new ErrorTracer());

			// SitUploader.Add adds to a dictionary keyed by plan id and seeds the plan's queue
			// with sessions already saved on disk.
			sitDataUploader.Add(planStorageInfo.PlanId, planConfig.HostAddress, planConfig.HostPort, new ErrorTracer());
		}

		/// <summary>
		/// Disposes only records in planStorages; a record left in pendingPlanStorages is not
		/// disposed here.
		/// </summary>
		public void Dispose()
		{
			foreach (AgentPlanStorageInfo storageInfo in planStorages.Values)
			{
				storageInfo.Dispose();
			}
		}
	}
}
