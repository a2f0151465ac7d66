/// <summary>
/// Single-method contract exposing a parameterless Reset with no return value.
/// </summary>
internal interface IResettable
{
    void Reset();
}
