/*
 * Filters Error objects through a hashed buffer, storing each error with itself as both key and
 * value and using the base class's buffer size and comparer.
 */
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.Omits
{
	public class Deduplicator : FilterWithHashedBuffer<Error>
	{
		protected override FilterCore CreateFilterCore()
		{
			return new MyFilterCore(BufferSize, Comparer);
		}
		#region Private class MyFilterCore
		private sealed class MyFilterCore : FilterCore
		{
			public override void Put(Error obj)
			{
				Buffer.Set(obj, obj);
			}
		}
		#endregion
	}
}
