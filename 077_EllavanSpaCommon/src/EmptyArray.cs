namespace Ellavan.Spa.Common
{
	/// <summary>
	/// One shared empty array per element type.
	/// </summary>
	internal static class EmptyArray<T>
	{
		public static readonly T[] Instance = new T[0];
	}
}
