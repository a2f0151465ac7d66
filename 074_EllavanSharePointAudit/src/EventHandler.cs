/*
 * Collects SharePoint audit events in an in-memory queue and drains it in batches on a task from
 * the scheduler. Each batch goes to the remote event service while the timeout provider reports
 * its timeout reached. Otherwise, or when sending fails, the events are written one by one through
 * the audit log manager. A failed send restarts the timeout, so later batches go straight to the
 * database until it runs out, and a successful send stops it. The queue and the processing flag
 * are guarded by the lock from the threading model, and a queue over the threshold is collapsed
 * into one error event.
 */
namespace Ellavan.SharePoint.Audit
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.ServiceModel;
	using System.Text;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Common.Logging;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Services;
	using Ellavan.Spa.Services.Interfaces;
	using Ellavan.SharePoint.Audit.EventReceivers;
	using Ellavan.SharePoint.Audit.Services.Interfaces;

	/// <summary>
	/// Class that handles events from SharePoint and saves them to database
	/// </summary>
	internal class EventHandler : IEventHandler
	{
		private readonly IServiceProvider serviceProvider;
		private readonly ITaskScheduler taskScheduler;
		private readonly ILockPolicy queueLock;
		private readonly ITimeoutProvider timeout;
		private readonly Queue<Event> eventQueue = new Queue<Event>();
		/// <summary>
		/// Read without the lock in StartProcessingThread's first check. It is set after a task is
		/// scheduled while events remain, and DequeueEvent clears it when it takes nothing.
		/// </summary>
		private volatile bool isProcessingRunning;

		/// <summary>
		/// For example, 25 queued events are drained as batches of 10, 10 and 5, and then an empty
		/// dequeue ends the loop.
		/// </summary>
		private const int proccessedEventsBatchCount = 10;

		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

		public EventHandler(
			IServiceProvider provider,
			ITaskScheduler scheduler,
			IThreadingModel threadingModel,
			ITimeoutProvider timeout)
		{
			this.serviceProvider = provider;
			this.isProcessingRunning = false;
			this.taskScheduler = scheduler;
			this.queueLock = threadingModel.CreateLockObject();
			this.timeout = timeout;
		}

		public void HandleEvent(Event item)
		{
			// Enqueueing comes first so that a worker started next finds the item.
			this.Enqueue(item);
			this.StartProcessingThread();
		}

		private void Enqueue(Event item)
		{
			using (new AutoLock(this.queueLock))
			{
				this.eventQueue.Enqueue(item);
			}
		}

		private void StartProcessingThread()
		{
			// This is a double check: the unlocked test skips the lock when a worker is already
			// running, and the locked test stops two callers from both scheduling one.
			if (!this.isProcessingRunning)
			{
				using (new AutoLock(this.queueLock))
				{
					if (!this.isProcessingRunning)
					{
						try
						{
							this.taskScheduler.SafeExecute(new Task(this.ProcessEvents));
							// The flag is raised only while the queue still holds events, and the
							// worker clears it in DequeueEvent.
							if (!this.isProcessingRunning && this.eventQueue.Any())
							{
								this.isProcessingRunning = true;
							}
						}
						catch (Exception ex)
						{
							logger.Error("Starting process event failed.", ex);
							// If scheduling throws, the queue is drained on the calling thread
							// instead.
							this.ProcessEvents();
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes up to maxCount events after applying the queue limit. An empty result sets
		/// continueProcessing to false and clears isProcessingRunning under the same lock, so the
		/// next HandleEvent starts a new worker.
		/// </summary>
		private ICollection<Event> DequeueEvent(int maxCount, out bool continueProcessing)
		{
			var result = new List<Event>();
			var currentCount = 0;
			using (new AutoLock(this.queueLock))
			{
				this.CheckQueueLimit();
				while (this.eventQueue.Count > 0 && currentCount < maxCount)
				{
					result.Add(this.eventQueue.Dequeue());
					currentCount++;
				}

				continueProcessing = result.Count != 0;
				this.isProcessingRunning = continueProcessing;
			}

			return result;
		}

		/// <summary>
		/// Loops until a dequeue comes back empty. Any exception is logged as fatal and ends the
		/// loop.
		/// </summary>
		private void ProcessEvents()
		{
			try
			{
				var continueProcessing = true;
				while (continueProcessing)
				{
					var events = this.DequeueEvent(proccessedEventsBatchCount, out continueProcessing);
					if (events.Count != 0)
					{
						// The Spa event service is tried unless a failed send's timeout still runs.
						if (this.timeout.IsTimeoutReached)
						{
							this.SendEventsToService(events);
						}
						else
						{
							this.HandleUnprocessedEvents(events);
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Fatal("Process events was unexpected failed", ex);
			}
		}

		#region Check queue limit

		/// <summary>
		/// When the count is above the threshold, the whole queue is dropped and replaced by one
		/// ReceiverErrorEvent. Its message spans the time of the oldest queued event to now.
		/// Exceptions are logged and not thrown, so dequeueing goes on.
		/// </summary>
		private void CheckQueueLimit()
		{
			try
			{
				var queueLength = this.eventQueue.Count;
				if (queueLength > EventReceiverHelper.GetEventsThreshold()
					&& queueLength > 0)
				{
					var start = this.eventQueue.Dequeue().Time;
					var end = DateTime.UtcNow;
					eventQueue.Clear();
					var queueClearEvent = this.GetQueueClearEvent(start, end, queueLength);
					this.eventQueue.Enqueue(queueClearEvent);
					LogHelper.WriteLog("Check queue limit, count = {0}", queueLength);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("Error check queue limit, ex = {0}", ex);
			}
		}

		private Event GetQueueClearEvent(DateTime start, DateTime end, int count)
		{
			// The times use the "u" format, the universal sortable pattern yyyy-MM-dd HH:mm:ssZ.
			var message = String.Format(Properties.Resources.ReceiverEventQueueLimitExceeded, DateTimeToString(start), DateTimeToString(end));

			LogHelper.WriteLog(message);

			SPAdministrationWebApplication webApplication = SPAdministrationWebApplication.Local;
			// The event is linked to the first site collection of the local Central Administration
			// web application. Only its ID and URL are kept, and the site is disposed when the
			// using block exits.
			using (var webRoot = webApplication.Sites.First())
			{
				var evt = new ReceiverErrorEvent(new SiteKey(webRoot.ID, webApplication.Id))
				{
					CorrelationId = null,
					Url = webRoot.Url,
					WebApplicationUrl = EventReceiverHelper.GetDefaultZoneUrl(webApplication),
					SiteUrl = webRoot.Url,
					Time = DateTime.UtcNow,
					UserLogin = null,
					UserDisplayName = string.Empty,
					UserHostAddress = Environment.MachineName,
					MacAddress = null,
					Message = message
				};
				return evt;
			}
		}

		private string DateTimeToString(DateTime dateTime)
		{
			return dateTime.ToString("u");
		}

		#endregion

		private void SendEventsToService(ICollection<Event> events)
		{
			try
			{
				logger.Trace("Get event service instance");
				var eventService = this.serviceProvider.GetEventService();
				logger.Trace("Send events to Event service");
				// On success the timeout is stopped, so later batches also go to the service.
				eventService.AddEvents(events);

				this.timeout.Stop();

				Utils.DisposeManagedResourceIfNeeded(eventService, true);
			}
			catch (FaultException<EventProcessingException> ex)
			{
				logger.Error("Processing events on Event service failed. Try store events to database", ex);
				this.timeout.Restart();
				this.HandleUnprocessedEvents(ex.Detail.Events);
			}
			catch (Exception ex)
			{
				// For any other failure the whole batch goes to the database. Restarting the
				// timeout makes later batches skip the service until it is reached.
				this.timeout.Restart();
				logger.Error("Processing events failed. Try store events to database", ex);
				this.HandleUnprocessedEvents(events);
			}
		}

		private void HandleUnprocessedEvents(IEnumerable<Event> events)
		{
			WriteEventsToAuditDatabase(this.serviceProvider.GetAuditLogManager(), events);
		}

		/// <summary>
		/// Each event is stored on its own. A failure is logged together with a UTF-8 serialized
		/// view of the event, and the loop goes on with the next one.
		/// </summary>
		private static void WriteEventsToAuditDatabase(IAuditLogManager logManager, IEnumerable<Event> events)
		{
			// Delay creation of serializer to reduce memory usage
			AuditEventFactory serializer = null;

			foreach (var evt in events)
			{
				try
				{
					LogHelper.WriteLog("Try store event to database. Object url: {0}", evt.Url);
					logger.DebugFormat(CultureInfo.InvariantCulture,
				"Try store event to database. Object url: {0}", evt.Url);
					logManager.WriteAuditEvent(evt);
				}
				catch (Exception e)
				{
					var message = "Cannot store event to audit log. ";
					string eventView = null;
					try
					{
						if (serializer == null)
						{
							serializer = new AuditEventFactory(Encoding.UTF8);
						}

						eventView = serializer.SerializeEvent(evt);
					}
					catch (Exception ex1)
					{
						logger.Error("Cannot serailize event.", ex1);
						// If serialization also fails, the placeholder "<Unknown>" is logged
						// instead.
						eventView = "<Unknown>";
					}

					message += string.Format(CultureInfo.InvariantCulture, "Event: '{0}'", eventView);

					logger.Fatal(message, e);
					LogHelper.WriteLog("Try store event to database error. {0}", e);
				}
			}
		}
	}
}
