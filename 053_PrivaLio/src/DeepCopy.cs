using System;
using System.IO;

namespace PrivaLio
{
	/// <summary>
	/// Performs fast deep copy of an object
	/// </summary>
	public static class DeepCopy
	{
		/// <summary>
		/// Creates a deep copy of the sepecified object
		/// </summary>
		/// <param name="obj">Object to be copied</param>
		/// <returns>A deep copy of the specified object</returns>
		public static object Copy(object obj)
		{
			// A null input gives null rather than a serializer exception.
			if (obj == null)
			{
				return null;
			}
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
                // Every type in the object graph must be marked serializable, or Serialize throws.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                fmt.Serialize(stream, obj);
				// Rewind the stream so Deserialize reads from the start of the bytes just written.
				stream.Position = 0;

                return fmt.Deserialize(stream);
			}
		}
	}
}
