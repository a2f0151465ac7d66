namespace Ellavan.Spa.Common
{
	/// <summary>
	/// Lazy, double-checked creation per closed generic type. Whether creation runs only once
	/// depends on the threading model's lock excluding other threads.
	/// </summary>
	public static class SingletonHolder<T, TThreadingModel, TCreationPolicy>
		where T : class
		where TThreadingModel : IThreadingModel, new()
		where TCreationPolicy : ICreationPolicy<T>, new()
	{
		private static T instance;

		public static T GetInstance()
		{
			// Unlocked fast path. The null check is repeated under the lock.
			if (SingletonHolder<T, TThreadingModel, TCreationPolicy>.instance == null)
			{
				SingletonHolder<T, TThreadingModel, TCreationPolicy>.CreateInstance();
			}

			return SingletonHolder<T, TThreadingModel, TCreationPolicy>.instance;
		}

		private static void CreateInstance()
		{
			// check whether instance creation is blocked
			TThreadingModel threadingModel = new TThreadingModel();
			// Every call asks the model for a lock object. With MultithreadedModel this excludes
			// other threads only if TLock instances share state, as ClassLevelLockPolicy does.
			using (CustomResourceWrapper<ILockPolicy> lockPolicy = WrappersHelper.CreateResourceWrapper(threadingModel.CreateLockObject()))
			using (new AutoLock(lockPolicy.Get()))
			{
				// if instance creation is blocked then it means that another
				// instance of the class is already created by another thread
				if (SingletonHolder<T, TThreadingModel, TCreationPolicy>.instance == null)
				{
					TCreationPolicy creationPolicy = new TCreationPolicy();
					T newInstance = creationPolicy.Create();
					// Published only after creation finishes. Interlocked.Exchange in
					// MultithreadedModel is a full fence for the unlocked reader.
					threadingModel.AtomicAssign(ref SingletonHolder<T, TThreadingModel, TCreationPolicy>.instance, newInstance);				
				}
			}
		}
	}
}
