namespace Ellavan.UAVR.ServerLib
{
	using System.Threading;

	/// <summary>
	/// Lock policy backed by Monitor; Unlock must run on the thread that called Lock, once per
	/// Lock.
	/// </summary>
	public class MonitorResourceLock: ILockPolicy
	{
		private object source;

		// Constructor which takes the object to lock on.
		public MonitorResourceLock(object source)
		{
			this.source = source;
		}

		public void Lock()
		{
			Monitor.Enter(source);
		}

		public void Unlock()
		{
			Monitor.Exit(source);
		}
	}
}
