/*
 * Combines several sources of T into one enumeration. The constructors copy the given collection
 * into a new list, and each GetEnumerator call takes a fresh enumerator from every source and
 * hands them, with the comparer, to EnumeratorMerger.
 */
using System.Collections;
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Readers
{
  internal class ReaderMerger<T> : IReader<T>, IEnumerable<T>, IEnumerable
  {
    private IComparer<T> _comparer;
    private ICollection<IEnumerable<T>> _enumerables;

    public ReaderMerger(ICollection<IEnumerable<T>> enumerables, IComparer<T> comparer)
      : this(enumerables)
    {
      this._comparer = comparer;
    }

    public ReaderMerger(ICollection<IReader<T>> readers, IComparer<T> comparer)
      : this(readers)
    {
      this._comparer = comparer;
    }

    public ReaderMerger(ICollection<IEnumerable<T>> enumerables)
    {
      // Because of the copy, later changes to the passed collection do not affect this merger,
      // though the sources themselves are shared.
      this._enumerables = (ICollection<IEnumerable<T>>) new List<IEnumerable<T>>((IEnumerable<IEnumerable<T>>) enumerables);
    }

    public ReaderMerger(ICollection<IReader<T>> readers)
    {
      this._enumerables = (ICollection<IEnumerable<T>>) new List<IEnumerable<T>>();
      foreach (IEnumerable<T> reader in (IEnumerable<IReader<T>>) readers)
        this._enumerables.Add(reader);
    }

    public IEnumerator<T> GetEnumerator()
    {
      List<IEnumerator<T>> enumList = new List<IEnumerator<T>>();
      foreach (IEnumerable<T> enumerable in (IEnumerable<IEnumerable<T>>) this._enumerables)
        enumList.Add(enumerable.GetEnumerator());
      // With the constructors that take no comparer, _comparer stays null and is passed on as
      // null.
      return (IEnumerator<T>) new EnumeratorMerger<T>(enumList, this._comparer);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) this.GetEnumerator();
    }
  }
}
