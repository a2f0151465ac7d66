/*
 * Lock policy whose Lock and Unlock do nothing, so nothing is synchronised.
 */
namespace Ellavan.UAVR.ServerLib
{
	public class NoLockPolicy: ILockPolicy
	{
		public void Lock()
		{
		}

		public void Unlock()
		{
		}
	}
}
