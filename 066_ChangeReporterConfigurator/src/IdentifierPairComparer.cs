/*
 * Compares z values by the pair of Guids that fe() and fc() return.
 */
using System;
using System.Collections.Generic;

internal sealed class IdentifierPairComparer : IEqualityComparer<z>
{
  public bool Equals(z first, z second)
  {
    if (!first.fe().Equals(second.fe()))
      return false;
    return first.fc().Equals(second.fc());
  }

  public int GetHashCode(z item)
  {
    Guid firstId = item.fe();
    Guid secondId = item.fc();
    // Combining both Guid hashes keeps hashing consistent with Equals, since matching pairs yield
    // matching hashes.
    return firstId.GetHashCode() ^ secondId.GetHashCode();
  }
}
