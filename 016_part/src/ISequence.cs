/// <summary>
/// Provider that also supplies a typed enumerator for T0 alongside the inherited untyped GetSource.
/// </summary>
internal interface ISequence<T0> : IProvider
{
    ITypedSource<T0> GetEnumerator();
}
