/// <summary>
/// Typed cursor whose GetValue hides the object-returning GetValue of IValueSource, and which can
/// also be reset.
/// </summary>
internal interface ITypedSource<T0> : IValueSource, IResettable
{
    [System.Runtime.CompilerServices.SpecialName]
    new T0 GetValue();
}
