namespace SCMLib.Streams.Util
{
	internal class StringToBinary : IBinaryProvider<string>
	{
		public byte[] ToByteArray(string obj)
		{
			// Strings are encoded as UTF-8 with no byte order mark and no separator; callers add
			// their own line endings.
			return System.Text.Encoding.UTF8.GetBytes(obj);
		}
	}
}
