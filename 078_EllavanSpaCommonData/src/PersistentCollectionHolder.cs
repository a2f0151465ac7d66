/*
 * Concrete PersistentCollection that keeps its items in a caller-supplied ICollection and forwards
 * every Core operation to it. Load replaces those contents with the stored records. Save deletes
 * the existing data set and then writes the current contents again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Data
{
	public class PersistentCollectionHolder<T> : PersistentCollection<T>
	{
		readonly ICollection<T> ls;

		public PersistentCollectionHolder(ICollection<T> source, ILockPolicy lockPolicy, IDataSetAccessor<T> accessor)
			: base(lockPolicy, accessor)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.ls = source;
		}

		protected override void LoadCore()
		{
			// ToList reads the whole data set and closes the reader before Assign changes the
			// source collection.
			ls.Assign(LoadItems().ToList());
		}

		protected override void SaveCore()
		{
			// Deleting first means the stored data set is rebuilt from scratch rather than
			// appended to.
			DeleteByAccessor();
			SaveItems();
		}

		protected override void AddCore(T item)
		{
			this.ls.Add(item);
		}

		protected override void ClearCore()
		{
			this.ls.Clear();
		}

		protected override bool ContainsCore(T item)
		{
			return this.ls.Contains(item);
		}

		protected override void CopyToCore(T[] array, int arrayIndex)
		{
			this.ls.CopyTo(array, arrayIndex);
		}

		protected override int GetCountCore()
		{
			return ls.Count;
		}

		protected override bool IsReadOnlyCore()
		{
			return ls.IsReadOnly;
		}

		protected override bool RemoveCore(T item)
		{
			return ls.Remove(item);
		}

		protected override IEnumerator<T> GetEnumeratorCore()
		{
			return ls.GetEnumerator();
		}
	}
}
