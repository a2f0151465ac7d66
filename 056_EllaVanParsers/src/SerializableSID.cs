/*
 * Keeps a SID as its binary bytes so it can be serialized, converts implicitly to and from
 * SecurityIdentifier, and compares by value.
 */
using System;
using System.Security.Cryptography;
using System.Security.Principal;

namespace EllaVan.Parsers
{
	[Serializable]
	class SerializableSID
	{
		private byte[] binarySid;

		static SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

		private SerializableSID(SecurityIdentifier sid)
		{
			binarySid = new byte[sid.BinaryLength];
			sid.GetBinaryForm(binarySid, 0);
		}

		public static implicit operator SerializableSID(SecurityIdentifier sid)
		{
			return new SerializableSID(sid);
		}

		/// <summary>
		/// A null value converts to a null SecurityIdentifier.
		/// </summary>
		public static implicit operator SecurityIdentifier(SerializableSID value)
		{
			if (value == null)
				return null;
			return new SecurityIdentifier(value.binarySid, 0);
		}

		public static bool operator != (SerializableSID a, SerializableSID b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Two nulls are equal and a single null is not; otherwise Equals compares the SIDs byte by
		/// byte.
		/// </summary>
		public static bool operator == (SerializableSID a, SerializableSID b)
		{
			if (((object)a == null && (object)b != null) || ((object)a != null && (object)b == null))
				return false;
			if ((object)a == null && (object)b == null)
				return true;
			return a.Equals(b);
		}

		public override int GetHashCode()
		{
			// The hash is the first four bytes of the SHA-1 digest of the SID bytes, so equal SIDs
			// hash equally.
			return BitConverter.ToInt32(sha1.ComputeHash(binarySid), 0);
		}

		public override bool Equals(object obj)
		{
			if (obj is SerializableSID)
			{
				SerializableSID anotherSid = obj as SerializableSID;
				if(binarySid.Length != anotherSid.binarySid.Length)
					return false;
				for(int i = 0; i < binarySid.Length; i++)
					if (binarySid[i] != anotherSid.binarySid[i])
						return false;
				return true;
			}
			return false;
		}
	}
}
