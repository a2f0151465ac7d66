using System.Collections.Generic;

namespace SCMLib.Streams.Util
{

  /// <summary>
  /// Set stored as a dictionary mapping each value to itself, so Get can return the stored instance
  /// equal to a given key.
  /// </summary>
  public class HashSet20<T>
  {
    System.Collections.Generic.Dictionary<T, T> table = new System.Collections.Generic.Dictionary<T, T>();

    public HashSet20()
    {
    }

    public HashSet20(IEqualityComparer<T> comparer)
    {
      table = new Dictionary<T,T>(comparer);
    }

    protected System.Collections.Generic.Dictionary<T,T> Table
    { get { return table; } }

    public int Count
    { get { return table.Keys.Count; } }

    public System.Collections.Generic.ICollection<T> Keys { get { return table.Keys; } }

    /// <summary>
    /// The first stored instance is kept; a later equal value is ignored.
    /// </summary>
    public void Put(T value)
    {
      if (!table.ContainsKey(value))
        this.table[value] = value;
    }

    public void Put(System.Collections.Generic.IEnumerable<T> valueList)
    {
      if (valueList == null)
        throw new System.ArgumentNullException("valueList");
      foreach (T value in valueList)
        this.Put(value);
    }

    /// <summary>
    /// Removes and re-adds so the new instance takes the place of the stored one.
    /// </summary>
    public void Replace(T value)
    {
      this.table.Remove(value);
      table[value] = value;
    }

    public void Replace(System.Collections.Generic.IEnumerable<T> valueList)
    {
      if (valueList == null)
        throw new System.ArgumentNullException("valueList");
      foreach (T value in valueList)
      {
        this.Replace(value);
      }
    }

    public bool Contains(T value)
    {
      T t;
      return table.TryGetValue(value, out t);
    }

    /// <summary>
    /// Returns default(T) when no equal value is stored.
    /// </summary>
    public T Get(T key)
    {
      T value;
      table.TryGetValue(key, out value);
      return value;
    }
    
    public void Clear()
    {
      table.Clear();
    }

    /// <summary>
    /// Equal counts plus every item of other being contained here means both sets hold the same
    /// members.
    /// </summary>
    public bool CompareTo(HashSet20<T> other)
    {
      if (other == null)
        return false;
      if (Count != other.Count)
        return false;
      foreach (T item in other.Keys)
      {
        if (!this.Contains(item))
          return false;
      }
      return true;
    }

    public void Remove(T t)
    {
      bool result = table.Remove(t);
    }
  }

}
