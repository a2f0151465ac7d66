/*
 * Hands each event in a collection to an injected processor, inside a batch that is opened and
 * closed through a helper. An event whose processing throws either of two processor exception
 * types is logged and set aside, so the rest still run. After the batch is finished, the set-aside
 * events are raised together in one exception. Disposal is passed on to the processor when it
 * supports it.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using System;
using System.Collections.Generic;
using Common.Logging;

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
	internal sealed class EventService : IEventService, IDisposable
	{
		readonly IEventProcessor<Event> eventProcessor;
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public EventService(IEventProcessor<Event> eventProcessor)
        {
	        this.eventProcessor = eventProcessor;
        }

		public void AddEvents(ICollection<Event> events)
		{
			if (events == null)
				throw new ArgumentNullException("events");

            logger.Debug("Start processing collected events.");

			// Stays null until the first failure, so null after the loop means no event failed;
			// with three events where only the second throws, it ends holding just that one.
			List<Event> missedLocalEvents = null;
            EventProcessorHelper.StartBatchProcessing(eventProcessor);
            foreach (Event e in events)
			{
				try
				{
					eventProcessor.ProcessEvent(e);
				}
                catch (TypedAggregateException<EventProcessorException> ex)
				{
                    logger.Error("An exceptions occurred while processing event. More information in the service logs.", ex);

                    // Each inner error is logged on its own so that every processor failure for
                    // this event is recorded, not just the wrapper.
                    foreach (EventProcessorException exc in ex.InnerExceptions)
				    {
                        logger.Error(exc);
				    }

                    AddMissedLocalEvent(ref missedLocalEvents, e);
                }
                catch (EventPreprocessorException<Event> ex)
                {
                    logger.Error("An exceptions occurred while processing event.", ex);

                    AddMissedLocalEvent(ref missedLocalEvents, e);
                }
			}

            // Runs after failures of the two caught types too, so the batch is finished before the
            // failure exception is thrown.
            EventProcessorHelper.FinishBatchProcessing(eventProcessor);

			if (missedLocalEvents != null)
			{
				throw new EventProcessingException("Event processing failed.", missedLocalEvents);
			}

            logger.Debug("Finished processing collected events.");
        }

		/// <summary>
		/// The list is passed by ref so it can be created on first use and handed back to the
		/// caller's variable.
		/// </summary>
		static void AddMissedLocalEvent(ref List<Event> missedEvents, Event evt)
		{
			if (missedEvents == null)
				missedEvents = new List<Event>();

			missedEvents.Add(evt);
		}

		public void Dispose()
		{
			// The processor need not be disposable; if it isn't, disposal does nothing.
			IDisposable disposable = eventProcessor as IDisposable;
			if (disposable == null)
				return;

			disposable.Dispose();
		}
	}
}
