using SCMLib.Streams.Util;
using SCMLib.Storage;

namespace SCMLib.HostImpl.AuditArchive
{
	/// <summary>
	/// The queue of items that are read back as the same type they were written as.
	/// </summary>
	internal class TwinStorageIo<T> : TwinStorageIo<T, T>
	{
		public TwinStorageIo(TwinStorageManager storageManager, IBinarySerializer<T> serializer, int bufferSize)
			: base(storageManager, serializer, serializer, bufferSize)
		{
		}
	}
}
