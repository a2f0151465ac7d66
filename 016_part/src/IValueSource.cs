/// <summary>
/// Untyped cursor contract: a readiness check, the current value as object, and a step forward.
/// </summary>
internal interface IValueSource
{
    bool IsReady();
    object GetValue();
    void Advance();
}
