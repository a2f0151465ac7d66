using System.Collections;
using Ellavan.IUT.Library.ADInactUserTracker;

namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Orders report rows by account type (higher first), then by last logon, oldest first; accounts
	/// that never logged on come last.
	/// </summary>
	public class IUTUserComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			SUserInfo o1 = (SUserInfo)x;
			SUserInfo o2 = (SUserInfo)y;

			if (o1.AccType != o2.AccType)
				return o1.AccType > o2.AccType ? -1 : 1;

			if (o1.nlastLogon == 0 || o2.nlastLogon == 0)
				return o1.nlastLogon == o2.nlastLogon ? 0 : (o1.nlastLogon == 0 ? 1 : -1);

			return o1.nlastLogon.CompareTo(o2.nlastLogon);
		}
	}

	/// <summary>
	/// Runs an action on its own thread and waits for it a given time.
	/// </summary>
	internal static class ActionRunner
	{
		/// <summary>
		/// Throws TimeoutException when the action has not ended in time; the action keeps running
		/// in the background.
		/// </summary>
		internal static void bj(System.Action action, System.TimeSpan timeout)
		{
			var thread = new System.Threading.Thread(() => action()) { IsBackground = true };
			thread.Start();
			if (!thread.Join(timeout))
				throw new System.TimeoutException();
		}
	}
}
