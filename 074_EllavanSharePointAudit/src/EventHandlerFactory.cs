/*
 * Builds EventHandler instances. When hosted in IIS, GetGlobalEventHandler returns one shared
 * handler made by Create, with a thread pool scheduler, a monitor lock and its own one-minute
 * timeout. Outside IIS, each call builds a new handler with a single-thread scheduler and
 * threading model. These handlers share one process-wide timeout singleton, so a failed send in
 * one handler holds back service sends in the others.
 */
namespace Ellavan.SharePoint.Audit
{
	using System;
	using Ellavan.SharePoint.Audit.Services.Interfaces;
	using Ellavan.Spa.Common;

	/// <summary>
	/// Factory that helps create and get instance of EventHandler class
	/// </summary>
	class EventHandlerFactory : ICreationPolicy<EventHandler>
	{
		public EventHandler Create()
		{
			return new EventHandler(
										new ServiceProvider(),
										new ThreadPoolTaskScheduler(),
										new MultithreadedModel<MonitorResourceLock>(),
										GetMultiThreadedTimeout());
		}

		public static IEventHandler GetGlobalEventHandler()
		{
			if (IsHostedOnIIS())
			{
				return SingletonHolder<
					EventHandler,
					MultithreadedModel<ClassLevelLockPolicy<EventHandler>>,
					EventHandlerFactory>.GetInstance();
			}
			else
			{
				return new EventHandler(
					new ServiceProvider(),
					new SingleThreadTaskScheduler(),
					new SingleThreadedModel(),
					GetMultiThreadedTimeoutInstance());
			}
		}

		private static bool IsHostedOnIIS()
		{
			return System.Web.Hosting.HostingEnvironment.IsHosted;
		}

		private static ITimeoutProvider GetMultiThreadedTimeout()
		{
			return new MultiThreadedTimeoutProviderFactory().Create();
		}

		private static ITimeoutProvider GetMultiThreadedTimeoutInstance()
		{
			return SingletonHolder<
				ITimeoutProvider,
				MultithreadedModel<MonitorResourceLock>,
				MultiThreadedTimeoutProviderFactory>.GetInstance();
		}


		private class MultiThreadedTimeoutProviderFactory : ICreationPolicy<ITimeoutProvider>
		{
			private static readonly TimeSpan defaultSendTimeout = new TimeSpan(0, 1, 0);

			public ITimeoutProvider Create()
			{
				return new TimeoutHelper<MultithreadedModel<MonitorResourceLock>>(defaultSendTimeout);
			}
		}
	}
}
