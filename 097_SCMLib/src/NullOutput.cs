using SCMLib.Streams.Util;

namespace SCMLib
{
	/// <summary>
	/// Output that discards everything written to it, for places where output is not needed.
	/// </summary>
	internal class NullOutput<T> : IOutputConveyer<T>
	{
		public void Write(T obj)
		{ }
		public void Flush()
		{ }
	}
}
