/// <summary>
/// Contract for a type that hands out an untyped IValueSource through GetSource.
/// </summary>
internal interface IProvider
{
    IValueSource GetSource();
}
