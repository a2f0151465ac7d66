/*
 * Disposable collection with a lock policy that can be loaded, saved and checked for existence.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	public interface IPersistentCollection<T>:ICollection<T>, ILockPolicy, System.IDisposable
	{
		void Load();

		void Save();

		bool IsExists();
	}
}
