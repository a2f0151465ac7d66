/*
 * Immutable name, from and to triple with value equality, so it works as a key in hashed
 * collections.
 */
namespace PrivaLio.DataBase.SP
{
  public class ReportProperty
  {
    private readonly string m_name;
    private readonly string m_from;
    private readonly string m_to;

    public string From
    {
      get { return m_from; }
    }

    public string To
    {
      get { return m_to; }
    }

    public string DisplayName
    {
      get { return m_name; }
    }

    /// <summary>
    /// Nulls become empty strings, so ToString, Equals and GetHashCode never dereference null.
    /// </summary>
    public ReportProperty(string name, string from, string to)
    {
      m_name = name ?? string.Empty;
      m_from = from ?? string.Empty;
      m_to = to ?? string.Empty;
    }

    public override string ToString()
    {
      return DisplayName + ";" + From + "->" + To;
    }

    public override bool Equals(object obj)
    {
      ReportProperty cast = obj as ReportProperty;
      if (cast == null)
      {
        return false;
      }
      return DisplayName == cast.DisplayName && From == cast.From && To == cast.To;
    }

    /// <summary>
    /// XOR of the three hashes: swapping From and To gives the same hash, but Equals still tells
    /// the two apart.
    /// </summary>
    public override int GetHashCode()
    {
      return DisplayName.GetHashCode() ^ From.GetHashCode() ^ To.GetHashCode();
    }
  }
}
