/*
 * Hands out IAsyncWorker<T> instances: a plain DefaultAsyncWorker, or a DialogAsyncWorker that
 * takes a caption, description and owner window.
 */
using System.Windows.Forms;
using PrivaLio.BackgroundWork;

internal static class AsyncWorkerFactory
{
	public static IAsyncWorker<T> CreateWorker<T>()
	{
		return new DefaultAsyncWorker<T>();
	}

	public static IAsyncWorker<T> CreateWorkerWithOwner<T>(string caption, string description, IWin32Window owner)
	{
		DialogAsyncWorker<T> result = new DialogAsyncWorker<T>(caption, description, owner);
		return result;
	}
}
