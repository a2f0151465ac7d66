/*
 * Compares byte arrays by their contents, not by reference, so they can serve as hash-based keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.ServerSessions.AgentState.Version1 {
	public class TokenComparer: IEqualityComparer<byte[]>	{
		public bool Equals(byte[] x, byte[] y) {
			if(ReferenceEquals(x, y)) { return true; }
			if(x == null || y == null) { return false; }
			if(x.Length != y.Length) { return false; }

			// The lengths are already equal, so Zip pairs up every byte.
			return x.Zip(y, (a, b) => new { a, b }).All(e => e.a == e.b);
		}

		public int GetHashCode(byte[] obj) {
			if(obj == null) { return 0; }

			// Rotates the hash left one bit, then XORs in the next byte. For {1,2}: 0 gives 1,
			// rotating gives 2, and 2 XOR 2 gives 0. An empty array hashes to 0, the same as null.
			return (int)obj.Aggregate((uint)0, (a, b) => (((a << 1) | (a >> 31)) ^ b) );
		}
	}
}
