/// <summary>
/// Closeable cursor whose Current hides the untyped one and returns T0.
/// </summary>
internal interface ITypedCursor<T0> : ICursor, ICloseable
{
	new T0 Current();
}
