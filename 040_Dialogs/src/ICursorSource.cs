/// <summary>
/// Declares a source that returns an untyped cursor from GetCursor.
/// </summary>
internal interface ICursorSource
{
    ICursor GetCursor();
}
