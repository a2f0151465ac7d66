/*
 * Turns any non-null object into bytes stored next to its short assembly-qualified type name, so
 * Deserialize can rebuild the object without being told its type. Serialize wraps the object in a
 * private container and serializes that container. It then checks the result by restoring it and
 * comparing a fresh serialization of the restored object with one of the input, throwing
 * InvalidDataException when the bytes differ.
 */
using System;
using System.IO;

namespace FSCRLib
{
	/// <summary>
	/// Wraps an object together with its type name for binary serialization.
	/// </summary>
	[Serializable]
	public class SerializationContainer
	{
		protected readonly string DataType;
		protected readonly byte[] Data;

		private SerializationContainer(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));

			DataType = GetTypeName(obj);
			Data = Funcs.BinarySerialize2(obj);
		}

		/// <summary>
		/// Assembly qualified type name with the short assembly name.
		/// </summary>
		protected string GetTypeName(object obj)
		{
			string typeName = obj.GetType().AssemblyQualifiedName;
			string assemblyFullName = obj.GetType().Assembly.FullName;
			string assemblyName = assemblyFullName.Split(new char[] { ',' })[0];
			// Cuts the assembly part down to its simple name, so the Version, Culture and
			// PublicKeyToken parts never reach the stored type name.
			return typeName.Replace(assemblyFullName, assemblyName);
		}

		public static byte[] Serialize(object inData)
		{
			if (inData == null)
				return null;

			byte[] result = Funcs.BinarySerialize2(new SerializationContainer(inData));
			if (!TestOutput(inData, result))
				throw new InvalidDataException();

			return result;
		}

		protected static bool TestOutput(object inData, byte[] outData)
		{
			if (inData == null && outData == null)
				return true;

			byte[] restored = Funcs.BinarySerialize(Deserialize(outData));
			byte[] original = Funcs.BinarySerialize(inData);
			return StringComparer.Ordinal.Equals(Convert.ToBase64String(restored), Convert.ToBase64String(original));
		}

		public static object Deserialize(byte[] data)
		{
			if (data == null)
				return null;

			SerializationContainer container = (SerializationContainer)Funcs.BinaryDeserialize2(typeof(SerializationContainer), data);
			Type dataType = null;
			try
			{
				dataType = Type.GetType(container.DataType, true);
			}
			catch (Exception e)
			{
				// A stored type name that cannot be resolved is reported with that name as the
				// parameter name.
				throw new ArgumentOutOfRangeException(container.DataType, e);
			}

			return Funcs.BinaryDeserialize2(dataType, container.Data);
		}
	} // public class SerializationContainer
}
