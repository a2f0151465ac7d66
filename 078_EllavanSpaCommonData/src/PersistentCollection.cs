/*
 * Abstract base that keeps an in-memory collection in a subclass and stores it through an
 * IDataSetAccessor. Public ICollection members forward to the protected Core methods. Clear and a
 * successful Remove then call Save, while Add leaves saving to AddCore or to the caller.
 * Subclasses use LoadItems, DeleteByAccessor and SaveItems to read and rewrite the stored data
 * set. Lock and Unlock only delegate to the injected lock policy, so callers decide when to hold
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	public abstract class PersistentCollection<T> : IPersistentCollection<T>
	{
		readonly ILockPolicy _lockPolicy;
		private readonly IDataSetAccessor<T> _accessor;


		protected PersistentCollection(ILockPolicy lockPolicy, IDataSetAccessor<T> accessor)
		{
			this._lockPolicy = lockPolicy;
			this._accessor = accessor;
		}

		#region abstract members
		protected abstract void LoadCore();
		protected abstract void SaveCore();

		protected abstract void AddCore(T item);
		protected abstract void ClearCore();
		protected abstract bool ContainsCore(T item);
		protected abstract void CopyToCore(T[] array, int arrayIndex);
		protected abstract int GetCountCore();
		protected abstract bool IsReadOnlyCore();
		protected abstract bool RemoveCore(T item);
		protected abstract IEnumerator<T> GetEnumeratorCore();

		#endregion

		#region ILockPolicy Members

		public void Lock()
		{
			this._lockPolicy.Lock();
		}

		public void Unlock()
		{
			this._lockPolicy.Unlock();
		}

		#endregion

		#region IPersistentCollection<T> Members

		public void Load()
		{
			this.LoadCore();
		}

		public void Save()
		{
			this.SaveCore();
		}

		public bool IsExists()
		{
			return this._accessor.Exists;
		}

		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			this.AddCore(item);
		}

		public void Clear()
		{
			// Count is read before ClearCore runs, because afterwards it would report zero and the
			// save would be skipped.
			var needUpdate = Count > 0;

			ClearCore();

			// очищаем файл только, если в нём были какие-то записи
			if (needUpdate)
				Save();
		}

		public bool Contains(T item)
		{
			return this.ContainsCore(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			CopyToCore(array, arrayIndex);
		}

		public int Count
		{
			get { return this.GetCountCore(); }
		}

		public bool IsReadOnly
		{
			get { return this.IsReadOnlyCore(); }
		}

		public bool Remove(T item)
		{
			// Only a removal that actually changed the collection triggers Save, so removing an
			// absent item writes nothing.
			var result = RemoveCore(item);
			if (result)
				Save();

			return result;
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return this.GetEnumeratorCore();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumeratorCore();
		}

		#endregion

		/// <summary>
		/// The default does nothing, and subclasses override it to release their resources;
		/// Dispose() calls it with true and then suppresses finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }

		#region protected

		protected IEnumerable<T> LoadItems()
		{
			// The returned sequence is lazy: the reader opens only when enumeration starts, and a
			// missing data set yields an empty sequence rather than an error.
			return EnumerateItems(_accessor);
		}

		protected void DeleteByAccessor()
		{
			if (_accessor.Exists)
				_accessor.Delete();
		}

		protected virtual void SaveItems()
		{
			// Each item from GetEnumerator is appended in enumeration order to the writer returned
			// by Create. The writer is disposed when the loop ends, including when it throws.
			using (IDataSetWriter<T> writer = _accessor.Create())
			{
				foreach (T item in EnumerableExtensions.ToEnumerable(GetEnumerator()))
					writer.AppendRecord(item);
			}
		}

		private static IEnumerable<T> EnumerateItems(IDataSetAccessor<T> accessor)
		{
			if (accessor.Exists)
			{
				// The reader stays open until iteration completes or the enumerator is disposed,
				// so callers should finish or dispose the enumeration.
				using (IDataSetReader<T> reader = accessor.OpenReader())
				{
					while (!reader.IsEof())
						yield return reader.GetNextRecord();
				}
			}
		}

		#endregion
	}
}
